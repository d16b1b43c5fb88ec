// Stand-in for the CAD host's DentalNesting.NestingHelper: the scaling tool tip of a blank.
namespace DentalNesting
{
    public static class NestingHelper
    {
        public static string GenerateScalingInfoToolTip(MaterialBlock materialBlock) => Nesting.ConvertScaleFactorForDisplayString(materialBlock);

        // No renderer: no image of the blank or of a reconstruction is made.
        public static System.Windows.Media.Imaging.BitmapSource CreateMaterialBlockImage(Nesting nesting, DentalBaseDotNet.RangeImageObject rangeImage, System.Drawing.Color background, System.Drawing.Color materialBlockColor) => null;

        public static System.Windows.Media.Imaging.BitmapSource CreateReconstructionImage(Reconstruction reconstruction, DentalBaseDotNet.RangeImageObject rangeImage, System.Drawing.Color background, System.Drawing.Color color) => null;

        // The blank's material colour by name, else the given default.
        public static System.Drawing.Color GetMaterialBlockColor(MaterialBlock materialBlock, System.Drawing.Color defaultColor)
        {
            System.Drawing.Color c = string.IsNullOrEmpty(materialBlock?.MaterialColor) ? System.Drawing.Color.Empty : System.Drawing.Color.FromName(materialBlock.MaterialColor);
            return c.IsKnownColor ? c : defaultColor;
        }

        public static void OpenFileInExplorer(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                DentalConfig.Utils.FileUtils.FileUtil.OpenInExplorer(fileName);
        }
        // Whether the lot number can be exported: the lot field is on, and a required lot number is given.
        public static bool IsInputValidLotNo(bool isLotNoEnabled, bool isLotNoRequired, string lotNo) => isLotNoEnabled && (!isLotNoRequired || !string.IsNullOrWhiteSpace(lotNo));

        public class ProductionReportResult
        {
            public bool Success { get; set; }
        }

        // The host writes the production report of the jaw; no report is written here.
        public static ProductionReportResult GenerateProductionReport(DentalData.Jaw jaw, ProductionBlankTypeMode mode) => new ProductionReportResult { Success = false };
    }
}
