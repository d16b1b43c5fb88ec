// Stand-in for the CAD host's DentalData.IScreenshotCapableView: a view that can take a screenshot of itself.
namespace DentalData
{
    public interface IScreenshotCapableView
    {
        void MakeScreenshot(ScreenshotsSettings settings);
    }
}
