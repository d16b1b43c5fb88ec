using DentalProcessors.Models.Interface.ToothPlacement.Services;
using OnTheFlyFreeforming = HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming;

namespace DentalProcessors.Models.ToothPlacement.Services;

/// <summary>
/// Answers the morphing checks with the host's on-the-fly freeforming engine.
/// </summary>
internal class InstantAnatomicToothMorphingService : IInstantAnatomicToothMorphingService
{
    /// <summary>
    /// Both calls pass straight to the static engine; no state is held here.
    /// </summary>
    public bool AnyTeethAs(bool frontOrPremolar, List<ToothPart> parts) => OnTheFlyFreeforming.AnyTeethAs(frontOrPremolar, parts);

    public void OnTheFly_CheckAndUpdateMetaDataToBeValid(List<ToothPart> parts) => OnTheFlyFreeforming.OnTheFly_CheckAndUpdateMetaDataToBeValid(parts);
}
