using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    /// <summary>
    /// The members of the report step that its rests call and none declares: the main window, the translations, the
    /// screenshots of the ortho reports, the choice of the images and teeth the report and the smile video use.
    /// </summary>
    public partial class ReportPageViewModel
    {
        /// <summary>
        /// The host's main window the smile design runs in.
        /// </summary>
        private DentalCADWindow MainWindow => _model?.MainWindow;

        private static ITranslationProvider Translation => ConfigBase.Translation;

        /// <summary>
        /// Takes the screenshots the selected reports need with the theme's background: the common ones while they are
        /// stale, then the ortho reports' ones. False when they were cancelled.
        /// </summary>
        private async Task<bool> CreateScreenShotsForReports()
        {
            ReportTheme reportTheme = SelectedTheme == Theme.Light ? ReportTheme.LightTheme(LightLogoPath) : ReportTheme.DarkTheme(DarkLogoPath);
            System.Drawing.Color background = reportTheme.Background.ToWinformsColor();
            using (StartWaiting())
            {
                if (!IsCommonDataValid)
                {
                    _contentGenerator.CreateCommonScreenshots(background, IncludeOrthoReport, SelectedTheme == Theme.Light);
                    IsCommonDataValid = true;
                }

                _contentGenerator.CreateScreenshotsForOrthoReport(background);
                IsCancelUpdateAvailable = true;
                try
                {
                    return await _contentGenerator.CreateScreenshotsForOrthoReportAsync(UpdateAllPreviewsControl, background,
                        ReportTheme.DarkTheme(DarkLogoPath).Background.ToWinformsColor(), SelectedTheme == Theme.Light);
                }
                finally
                {
                    IsCancelUpdateAvailable = false;
                }
            }
        }

        /// <summary>
        /// The report's images are the ones the user selected.
        /// </summary>
        internal static bool FilterOutUnSelectedParts(ToothPart part) => part.IsSelected;

        /// <summary>
        /// Takes the screenshot of a report image with its description as caption and the scene's background; failed when no
        /// screenshot could be taken at all, success when it holds an image.
        /// </summary>
        private Task<(bool failed, bool success)> ProcessImageNumberForImagePartAndUploadScreenshot(Image2DPart imagePart, string description, bool onOverview,
            System.Drawing.Color backColor)
        {
            ScreenshotItemInformation screenshot = _model.Scene?.GenerateScreenshotPersistent(_model.Jaw, new ScreenshotsSettings { BackgroundColor = backColor }, true);
            if (screenshot == null)
            {
                return Task.FromResult((true, false));
            }

            screenshot.UserDefinedCommentForCaption = description;
            screenshot.ImageNumber = imagePart.ScreenshotItemInformation?.ImageNumber ?? string.Empty;
            imagePart.ScreenshotItemInformation = screenshot;
            return Task.FromResult((false, screenshot.IsValid));
        }

        /// <summary>
        /// A part's distance to the smile line can be told when the smile lines are known and the part is one the smile
        /// design edits.
        /// </summary>
        private bool HasSmileLineDistance(ToothPart part)
            => _model.GetSmileLines() != null && SmileDesignUtils.GetObjectsOfInterestForEditing(_model.Jaw).Contains(part);

        /// <summary>
        /// A part of a front tooth (incisor or canine) that ortho may move.
        /// </summary>
        private static bool IsMovableFrontTooth(ToothPart part)
            => part.Tooth != null && part.Tooth.ToothNumber % 10 is >= 1 and <= 3
               && DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(part.Tooth) != OrthoMoveableToothMode.NotMoveable;
    }
}
