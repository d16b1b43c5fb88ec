using System;
using DentalBaseDotNet;
using DentalData;
using DentalData.Services;

namespace DentalProcessorControls.BiteOpening.Models;

public record BiteOpeningArticulationModel(Vec3 IncisalPoint, Vec3 OcclusalPlaneNormal, Vec3 MedianPlaneNormal,
    RotationAxisModel RotationAxis, String ArticulatorName);


/// <summary>
/// Tracks the rotation axis of the jaw during the mouth opening.
/// It defines a point (global coordinate system) around which the jaw relative to the opposing jaw is rotated.
/// It also defines a direction vector of the rotation axis (global coordinate system).
/// </summary>
/// <param name="Location">A point of the rotation axis (Global coordinate system)</param>
/// <param name="Direction">The direction vector of the rotation axis (Global coordinate system)</param>
public record RotationAxisModel(Vec3 Location, Vec3 Direction)
{
    /// <summary>
    /// Returns a clone of this object in the given coordinate system
    /// </summary>
    public RotationAxisModel CloneTransformed(Matrix4 trans)
    {
        Vec3 loc = trans * this.Location; // for concrete points in space, transform with traslation included
        Vec3 formerPlaceInGlobalCoords = trans.MultDirMatrix(this.Direction); // for vectors without location translation, transform without translation
        
        // Both members of the clone are in the coordinate system of trans; this record is left
        // unchanged.
        return new RotationAxisModel(loc, formerPlaceInGlobalCoords);
    }
}

/// <summary>
/// Mutable working state of the bite opening; only Jaw is fixed after construction.
/// </summary>
public class BiteOpeningModel
{
    public IJaw Jaw { get; }

    public Services.JawSelectionMode JawSelectionMode { get; set; }
    /// <summary>
    /// Changing the axis means assigning a new record; Location and Direction are init-only and
    /// cannot be set separately.
    /// </summary>
    public RotationAxisModel RotationAxis { get; set; }
    public double CurrentTranslationLowerJawValue { get; set; }
    public double CurrentRotationLowerJawValue { get; set; }
    public double CurrentTranslationUpperJawValue { get; set; }
    public double CurrentRotationUpperJawValue { get; set; }
    public DenturePlacementCoordinatesMetaData TargetOcclusalPlaneCoordinates { get; set; }

    /// <summary>
    /// Starts a fresh opening: all four offsets are zero and the lower jaw is selected.
    /// </summary>
    public BiteOpeningModel(IJaw jaw, DenturePlacementCoordinatesMetaData targetOcclusalPlaneCoordinates, RotationAxisModel targetRotationsAxis)
    {
        Jaw = jaw;
        TargetOcclusalPlaneCoordinates = targetOcclusalPlaneCoordinates;
        RotationAxis = targetRotationsAxis;
        CurrentTranslationLowerJawValue = 0;
        CurrentRotationLowerJawValue = 0;
        CurrentTranslationUpperJawValue = 0;
        CurrentRotationUpperJawValue = 0;
        JawSelectionMode = Services.JawSelectionMode.Lower;
    }

    /// <summary>
    /// Restores a saved state. Arguments run translation lower, translation upper, rotation lower,
    /// rotation upper, unlike the property order; all are doubles, so a swapped pair still
    /// compiles.
    /// </summary>
    public BiteOpeningModel(IJaw jaw, DenturePlacementCoordinatesMetaData targetOcclusalPlaneCoordinates,
        RotationAxisModel targetRotationsAxis, double currentTranslationLowerJawValue,
        double currentTranslationUpperJawValue, double currentRotationLowerJawValue,
        double currentRotationUpperJawValue, Services.JawSelectionMode mode)
    {
        Jaw = jaw;
        TargetOcclusalPlaneCoordinates = targetOcclusalPlaneCoordinates;
        RotationAxis = targetRotationsAxis;
        CurrentTranslationLowerJawValue = currentTranslationLowerJawValue;
        CurrentRotationLowerJawValue = currentRotationLowerJawValue;
        CurrentTranslationUpperJawValue = currentTranslationUpperJawValue;
        CurrentRotationUpperJawValue = currentRotationUpperJawValue;
        JawSelectionMode = mode;
    }
}
