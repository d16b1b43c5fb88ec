// Stand-in for the CAD host's DentalData.ScreenshotCapableViewInfo: title, icon and view of a screenshot source.
namespace DentalData
{
    public class ScreenshotCapableViewInfo
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public IScreenshotCapableView ScreenshotCapableView { get; set; }
    }
}
