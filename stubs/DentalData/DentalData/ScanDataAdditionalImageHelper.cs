// Stand-in for the CAD host's DentalData.ScanDataAdditionalImageHelper: the images that came with a scan (photos of the preparation).
namespace DentalData
{
    public static class ScanDataAdditionalImageHelper
    {
        // When the image viewer is shown.
        public enum ShowMode
        {
            Never,
        }
    }
}
