/*
 * Plain pair of an integer step count and a caption text, with no logic of its own.
 */
namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public class ScreenshotResolution
    {
        public int Steps { get; set; }
        public string Caption { get; set; }

        public ScreenshotResolution()
        {

        }
    }
}
