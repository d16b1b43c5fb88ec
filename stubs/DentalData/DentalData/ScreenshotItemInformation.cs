// Stand-in for the CAD host's DentalData.ScreenshotItemInformation: one screenshot and where it is exported to.
namespace DentalData
{
    public class ScreenshotItemInformation
    {
        [Flags]
        public enum ScreenshotExportTargets
        {
            None = 0,
            SmileDesignReport = 8,
        }

        public ScreenshotExportTargets ExportTargets { get; set; }

        public byte[] ScreenshotData { get; set; }

        // False while no image was taken.
        public bool IsValid => ScreenshotData != null;

        public string UserDefinedCommentForCaption { get; set; }

        // The number the screenshot is shown under in the report's image layout.
        public string ImageNumber { get; set; }

        public System.Drawing.Image Screenshot { get; set; }
    }
}
