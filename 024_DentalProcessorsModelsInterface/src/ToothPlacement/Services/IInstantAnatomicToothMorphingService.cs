using DentalData;

namespace DentalProcessors.Models.Interface.ToothPlacement.Services;

/// <summary>
/// Checks on the parts that instant anatomic tooth morphing works on.
/// </summary>
public interface IInstantAnatomicToothMorphingService
{
    /// <summary>
    /// True if any of the parts belongs to a front or premolar tooth (frontOrPremolar true) or to a
    /// posterior tooth (false).
    /// </summary>
    bool AnyTeethAs(bool frontOrPremolar, List<ToothPart> parts);

    /// <summary>
    /// Brings the morphing metadata of the parts into a valid state.
    /// </summary>
    void OnTheFly_CheckAndUpdateMetaDataToBeValid(List<ToothPart> parts);
}
