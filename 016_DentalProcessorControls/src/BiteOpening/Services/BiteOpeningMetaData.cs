/*
 * Holds one immutable bite-opening state: the selected jaw, translation and rotation values for
 * each jaw, a placement backup and a rotation axis.
 */
using System;
using DentalBaseDotNet;
using DentalData.Services;

namespace DentalProcessorControls.BiteOpening.Services;

/// <summary>
/// Because this is a positional record, instances compare by value; each pair of translation or
/// rotation arguments gives the lower jaw first.
/// </summary>
public record BiteOpeningMetaData(JawSelectionMode SelectionMode, Double CurrentTranslationValueLower, Double
    CurrentTranslationValueUpper, Double CurrentRotationValueLower, Double CurrentRotationValueUpper,
    DenturePlacementCoordinatesMetaData DenturePlacementBackup, Vec3 RotationAxisDirection, Vec3 RotationAxisPoint);
