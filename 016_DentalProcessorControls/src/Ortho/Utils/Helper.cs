using DentalHelperLib.Ortho;

namespace DentalProcessorControls.Ortho.Utils;

internal static class Helper
{
    // The numbers of the jaw's teeth that segmentation has given a tooth part.
    public static List<int> GetSegmentedTeeth(IJaw jaw) =>
        jaw.Teeth.Where(t => DataManager.GetSegmentedToothPart(t) != null).Select(t => t.ToothNumber).ToList();

    // The tooth numbers the jaw has no segmented tooth for.
    public static IReadOnlyList<int> GetMissingTeeth(IJaw jaw) =>
        Tooth.AllToothNumbers.Except(GetSegmentedTeeth(jaw)).ToList();

    // The tooth placement of one jaw in the given setup step.
    public static ToothDisplacementInfoInLayer CreateDisplacementInfo(IntermediateStep step, JawType jawType) =>
        new ToothDisplacementInfoInLayer(step, jawType);
}
