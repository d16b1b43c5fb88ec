using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.Ortho.RxForm;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewerObjects;
using DentalProcessorControls.SmileDesign.VisualSetups;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report
{
    /// <summary>
    /// Makes the images and tables of the smile design report from the smile design model: the smile and retracted photos the
    /// model holds, the measurement tables of the parts of interest, and screenshots of the model's scene in the visual setup
    /// named like the resource (a setup the manager does not hold leaves the scene as it is). A resource is made on its first
    /// request and kept until the model is copied anew; the screenshot passes make a report's resources ahead.
    /// </summary>
    public class ContentGenerator : IDisposable
    {
        private readonly Dictionary<ReportResourceType, object> _resources = new Dictionary<ReportResourceType, object>();
        private readonly Dictionary<(ReportResourceType, int), ImageSource> _toothResources = new Dictionary<(ReportResourceType, int), ImageSource>();
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private SmileDesignModel _model;
        private System.Drawing.Color _background = System.Drawing.Color.White;
        private bool _isCreatingScreenshots;

        public ContentGenerator(SmileDesignModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Screenshots are taken with a fully transparent background colour (a draft report's pages show through).
        /// </summary>
        public bool EnforceScreenshotClearColorAlphaToZero { get; set; }

        /// <summary>
        /// Takes the model's current state: the resources made from an earlier state are dropped.
        /// </summary>
        public void DeepCopySmileDesign(SmileDesignModel model)
        {
            _model = model;
            _resources.Clear();
            _toothResources.Clear();
        }

        /// <summary>
        /// The image of the first of the resources that has one (e.g. the smile photo, else the retracted photo); null when none has.
        /// </summary>
        public ImageSource GetImageSource(params ReportResourceType[] types)
            => types.Select(GetResource).OfType<ImageSource>().FirstOrDefault();

        public object GetResource(ReportResourceType type)
        {
            if (!_resources.TryGetValue(type, out object resource))
            {
                resource = CreateResource(type);
                _resources[type] = resource;
            }

            return resource;
        }

        /// <summary>
        /// The resource of one tooth: the screenshot in the visual setup named "&lt;resource&gt;.&lt;tooth number&gt;".
        /// </summary>
        public ImageSource GetImageSourceFromMap(ReportResourceType type, int toothNumber)
        {
            if (!_toothResources.TryGetValue((type, toothNumber), out ImageSource image))
            {
                image = CreateScreenshot(type + "." + toothNumber);
                _toothResources[(type, toothNumber)] = image;
            }

            return image;
        }

        /// <summary>
        /// The step may not be left while screenshots are being taken.
        /// </summary>
        public bool IsAllowedToGoBackOrNext() => !_isCreatingScreenshots;

        public void CancelCreateScreenshots() => _cancellation.Cancel();

        /// <summary>
        /// The ortho doctor report's Rx form of the jaw, drawn in the report's theme.
        /// </summary>
        public static object CreateRxFormScreenshot(Jaw jaw, ReportTheme theme)
        {
            if (jaw == null)
            {
                return null;
            }

            var viewModel = new CaseDescriptionViewModel(new List<int>(), new RxFormValidityCheck(jaw, new UIWindowsMessagingService(), ConfigBase.Translation));
            RxFormAdapter.TryLoadDataIntoRxForm(viewModel, jaw);
            var view = new CaseDescriptionView(viewModel)
            {
                Background = new SolidColorBrush(theme.Background),
                Foreground = new SolidColorBrush(theme.Foreground),
            };
            view.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return ImageHelper.RenderFrameworkElement(view, Math.Max(1, view.DesiredSize.Width), Math.Max(1, view.DesiredSize.Height), true);
        }

        /// <summary>
        /// The resources every report uses: the photos, the design outlines, the facial features and the scans.
        /// </summary>
        public void CreateCommonScreenshots(System.Drawing.Color background, bool includeOrthoReport, bool isLightTheme)
        {
            _background = background;
            CreateResources(CommonResources.Where(type => includeOrthoReport || !IsOrthoResource(type)), CancellationToken.None);
        }

        public void CreateScreenshotsForSmileCreatorReport(System.Drawing.Color background)
        {
            _background = background;
            CreateResources(AllResources.Where(type => !IsOrthoResource(type) && !CommonResources.Contains(type)), CancellationToken.None);
        }

        /// <summary>
        /// Makes the smile creator report's resources again with the theme's background; false when cancelled.
        /// </summary>
        public Task<bool> CreateScreenshotsAsync(AsyncAwaitHelperControl control, System.Drawing.Color background, bool isLightTheme)
        {
            _background = background;
            return CreateResourcesAsync(AllResources.Where(type => !IsOrthoResource(type)));
        }

        public void CreateScreenshotsForOrthoReport(System.Drawing.Color background)
        {
            _background = background;
            CreateResources(AllResources.Where(IsOrthoResource), CancellationToken.None);
        }

        /// <summary>
        /// Makes the ortho reports' resources with the theme's background (the dark background where the report shows scans on
        /// dark); false when cancelled.
        /// </summary>
        public Task<bool> CreateScreenshotsForOrthoReportAsync(AsyncAwaitHelperControl control, System.Drawing.Color background, System.Drawing.Color darkBackground, bool isLightTheme)
        {
            _background = isLightTheme ? background : darkBackground;
            return CreateResourcesAsync(AllResources.Where(IsOrthoResource));
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
            _resources.Clear();
            _toothResources.Clear();
        }

        private static IEnumerable<ReportResourceType> AllResources => Enum.GetValues<ReportResourceType>();

        private static readonly ReportResourceType[] CommonResources =
        {
            ReportResourceType.SmileBeforeTreatment,
            ReportResourceType.RetractedBeforeTreatment,
            ReportResourceType.Outline,
            ReportResourceType.OutlineWithRetracted,
            ReportResourceType.FacialFeatures,
            ReportResourceType.JawScanFront,
            ReportResourceType.JawScanFrontBottom,
            ReportResourceType.JawScanFrontTop,
            ReportResourceType.JawScanLeft,
            ReportResourceType.JawScanRight,
            ReportResourceType.UpperJaw,
        };

        /// <summary>
        /// The resources only the ortho reports show (aligned models, occlusions, tooth mass loss, virtual preparations).
        /// </summary>
        private static bool IsOrthoResource(ReportResourceType type)
        {
            string name = type.ToString();
            return name.Contains("Ortho") || name.Contains("Aligned") || name.Contains("Occlusions") || name.Contains("TML")
                   || name.Contains("VirtuallyPrepared") || name.Contains("ToothCutView") || name == nameof(ReportResourceType.FacialFeaturesInitial);
        }

        private void CreateResources(IEnumerable<ReportResourceType> types, CancellationToken token)
        {
            _isCreatingScreenshots = true;
            try
            {
                foreach (ReportResourceType type in types.ToList())
                {
                    token.ThrowIfCancellationRequested();
                    _resources[type] = CreateResource(type);
                }
            }
            finally
            {
                _isCreatingScreenshots = false;
            }
        }

        private async Task<bool> CreateResourcesAsync(IEnumerable<ReportResourceType> types)
        {
            if (_cancellation.IsCancellationRequested)
            {
                _cancellation.Dispose();
                _cancellation = new CancellationTokenSource();
            }

            CancellationToken token = _cancellation.Token;
            try
            {
                foreach (ReportResourceType type in types.ToList())
                {
                    // The dispatcher draws between two screenshots, so the step stays responsive and can be cancelled.
                    await Task.Yield();
                    CreateResources(new[] { type }, token);
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private object CreateResource(ReportResourceType type)
        {
            switch (type)
            {
                case ReportResourceType.SmileBeforeTreatment:
                    return _model?.SmileImage?.BitmapImage;
                case ReportResourceType.RetractedBeforeTreatment:
                    return _model?.RetractedImage?.BitmapImage;
                case ReportResourceType.MeasurementsTable:
                    return CreateMeasurementsTable(SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(_model?.Jaw));
                case ReportResourceType.MeasurementsTableOrtho:
                    return CreateMeasurementsTable(_model?.Jaw?.AllPartsOfType(ToothPartTypeCollection.OrthoPlanRestorativeToothModels));
                default:
                    return CreateScreenshot(type.ToString());
            }
        }

        /// <summary>
        /// One row per measured part: its tooth number and its width x height in the view plane.
        /// </summary>
        private string[,] CreateMeasurementsTable(List<ToothPart> parts)
        {
            if (_model?.Jaw == null || parts == null)
            {
                return null;
            }

            parts = parts.Where(p => p.Tooth != null).OrderBy(p => p.Tooth.ToothNumber).ToList();
            var table = new string[parts.Count, 2];
            using (new MeasurementTool(_model.Scene, parts))
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    table[i, 0] = parts[i].Tooth.ToothNumberForDisplay;
                    table[i, 1] = parts[i].GetMeshData_String(MeasurementTool.DataKeyMeasurement);
                }
            }

            return table;
        }

        /// <summary>
        /// The model's scene in the named visual setup, with the report's background; null when the host took no image.
        /// </summary>
        private ImageSource CreateScreenshot(string setupName)
        {
            if (_model?.Scene == null)
            {
                return null;
            }

            VisualSetupManager.Instance.ChangeSetup(setupName);
            var settings = new ScreenshotsSettings
            {
                BackgroundColor = EnforceScreenshotClearColorAlphaToZero ? System.Drawing.Color.FromArgb(0, _background) : _background,
            };
            ScreenshotItemInformation screenshot = _model.Scene.GenerateScreenshotPersistent(_model.Jaw, settings, false);
            return screenshot.IsValid ? ImageHelper.ConvertToWpfImage(screenshot.ScreenshotData) : null;
        }
    }
}
