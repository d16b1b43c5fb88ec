// Stand-in for the CAD host's DentalData.ScreenshotsSettings: the settings a screenshot is taken with.
namespace DentalData
{
    public class ScreenshotsSettings
    {
        // The colour the screenshot's background is cleared with.
        public System.Drawing.Color BackgroundColor { get; set; }
    }
}
