// Stand-in for the CAD host's DentalData.ScreenshotsData: the screenshots a jaw keeps with their export targets.
namespace DentalData;

public class ScreenshotsData
{
    public List<ScreenshotItemInformation> Screenshots { get; } = new();

    public bool HasScreenshotsForGivenExportTarget(ScreenshotItemInformation.ScreenshotExportTargets target)
        => Screenshots.Any(s => (s.ExportTargets & target) == target);
}
