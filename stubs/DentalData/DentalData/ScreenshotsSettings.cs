// Stand-in for the CAD host's DentalData.ScreenshotsSettings: the settings a screenshot is taken with.
namespace DentalData
{
    public class ScreenshotsSettings
    {
    }
}
