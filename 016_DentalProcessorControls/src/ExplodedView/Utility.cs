using DentalBaseDotNet;
using DentalData;

using System;
using System.Collections.Generic;

namespace DentalProcessorControls.ExplodedView;

/// <summary>
/// The exploded view's slot table and axis check. A part's slot is its layer along the group axis: slot 0 stays in
/// place, higher slots are pulled further out. CorrectOffsets closes the gaps among slots 1 to 6.
/// </summary>
internal static class Utility
{
    public static readonly IReadOnlyDictionary<ToothPartType, int> ToothPartTypeOrder = new Dictionary<ToothPartType, int>
    {
        { ToothPartType.Preparation, 0 },
        { ToothPartType.PreparationLimit, 0 },
        { ToothPartType.OriginalPreparationLimit, 0 },
        { ToothPartType.TissueLevel, 0 },
        { ToothPartType.CrownBottom, 1 },
        { ToothPartType.Crown, 2 },
        { ToothPartType.CancellousOcclusion, 3 },
        { ToothPartType.CancellousIntact, 3 },
        { ToothPartType.ManipulationObject, 4 },
        { ToothPartType.Bite, 6 },
    };

    /// <summary>
    /// True for an axis of about unit length; a zero, NaN or unscaled axis is not one to explode along.
    /// </summary>
    public static bool IsRoughlyNormal(Vec3 axis)
    {
        return !axis.isNaN_Or_Infinity && Math.Abs(axis.Length - 1) < 0.05;
    }
}
