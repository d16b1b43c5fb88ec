/*
 * Positional record of crown generation settings where every parameter has a default, so callers
 * pass only what differs; for example, new CrownGenerationConfig(Style: "x") keeps Version 2 and
 * MaxDepth 0.05.
 */
using System;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

record CrownGenerationConfig(bool DoAdaptMaxDepth = true, string Style = "select", double OffsetAmount = 1,
    double RequestedSurfaceDetails = 0.7, double MaxDepth = 0.05, double LeftDepth = 0.1, double RightDepth = 0.1,
    double DoArealInterproximalContacts = 1, double PrepMatStrengthChew = 0.5, double PrepMatStrengthSides = 0.5,
    double DistanceToAntagonist = 0.1, double DistanceToNeighbor = 0, bool DoHighResStyle = false,
    bool EnforceInterproximalContacts = false, int Version = 2);
