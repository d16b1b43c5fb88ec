using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.VisualSetups;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The model of the open smile design: the main window, scene and jaw it runs in, its face parts
    /// (photos and face scan) with their roles (smile photo, retracted photo, realistic previews, the
    /// active part), the default view the photos are registered in, the view depths parts are placed
    /// at, the detected face features, the helpers and the photo service. Instance is the one of the
    /// smile design in progress, null while none is.
    /// </summary>
    public class SmileDesignModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>Mesh data key of a face part's role (a RegistrationModes value).</summary>
        public const string DataKeyImageType = "SmileDesign.ImageType";

        /// <summary>Mesh data key of the treatment a realistic preview image shows.</summary>
        public const string DataKeyRealisticPreviewKey = "SmileDesign.RealisticPreviewKey";

        /// <summary>Mesh data key of the default view saved with a photo.</summary>
        public const string DataKeyDefaultView = "SmileDesign.DefaultView";

        // The offsets of the view depths from the parts' box, as in the smile design view: in front
        // the smile photo and (further) the helpers, behind the retracted photo.
        internal const double SmileImageDepthOffset = 1.0;
        internal const double HelperDepthOffset = 2.0;
        internal const double RetractedImageDepthOffset = 1.0;
        internal const double RealisticPreviewImageDepthOffset = 0.5;

        public static SmileDesignModel Instance { get; set; }

        public DentalCADWindow MainWindow { get; set; }

        public Scene Scene { get; }

        public Jaw Jaw { get; }

        public FovSyncTool FovSyncTool { get; }

        public SmileDesignHelpers Helpers { get; }

        public SmileDesignSmilePhotoService SmilePhotoService { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public SmileDesignModel()
        {
        }

        public SmileDesignModel(DentalCADWindow mainWindow, Scene scene, Jaw jaw)
        {
            MainWindow = mainWindow;
            Scene = scene;
            Jaw = jaw;
            FovSyncTool = new FovSyncTool(this);
            Helpers = new SmileDesignHelpers(this);
            SmilePhotoService = new SmileDesignSmilePhotoService(this);
            _smileImage = FaceParts.OfType<Image2DPart>().FirstOrDefault(p => p.GetMeshData_Int(DataKeyImageType) == (int)RegistrationModes.SmileImage);
            _retractedImage = FaceParts.OfType<Image2DPart>().FirstOrDefault(p => p.GetMeshData_Int(DataKeyImageType) == (int)RegistrationModes.Retracted);
            ToothPart withView = (ToothPart)_smileImage ?? _retractedImage;
            DefaultViewMatrix = withView?.GetMeshData_Matrix4(DataKeyDefaultView) ?? Matrix4.Zero;
        }

        #region face parts and their roles

        private Image2DPart _smileImage;
        private Image2DPart _retractedImage;
        private ToothPart _activeFacePart;
        private bool _isOrientationLocked;

        /// <summary>
        /// The jaw's photos and face scans.
        /// </summary>
        public List<ToothPart> FaceParts => Jaw == null ? new List<ToothPart>() : Jaw.AllParts.Where(IsFacePart).ToList();

        private static bool IsFacePart(ToothPart part) => part is Image2DPart || part.PartType == ToothPartType.ImportedImage || part.PartType == ToothPartType.FaceScan;

        public Image2DPart SmileImage
        {
            get => _smileImage;
            private set { _smileImage = value; RaisePropertyChanged(nameof(SmileImage)); }
        }

        public Image2DPart RetractedImage
        {
            get => _retractedImage;
            private set { _retractedImage = value; RaisePropertyChanged(nameof(RetractedImage)); }
        }

        public ToothPart FaceScan => FaceParts.FirstOrDefault(p => p.PartType == ToothPartType.FaceScan);

        /// <summary>
        /// The face part the user works on.
        /// </summary>
        public ToothPart ActiveFacePart
        {
            get => _activeFacePart;
            private set { _activeFacePart = value; RaisePropertyChanged(nameof(ActiveFacePart)); }
        }

        public List<Image2DPart> RealisticPreviewImages => FaceParts.OfType<Image2DPart>().Where(p => p.GetMeshData_String(DataKeyRealisticPreviewKey) != null).ToList();

        /// <summary>
        /// The mouth clipped out of the smile photo (by the lip curve); null for none.
        /// </summary>
        public ToothPart MouthPart => SmileImage?.ClippedParts.FirstOrDefault(p => p is not DentalData.SmileDesign.Helpers.HelperLipCurve);

        /// <summary>
        /// The mouth part of the face scan; null for none.
        /// </summary>
        public ToothPart MouthPartFaceScan => FaceScan?.ChildObjects.OfType<ToothPart>().FirstOrDefault(p => p is not DentalData.SmileDesign.Helpers.HelperLipCurve);

        public bool IsOrientationLocked
        {
            get => _isOrientationLocked;
            set { _isOrientationLocked = value; RaisePropertyChanged(nameof(IsOrientationLocked)); }
        }

        /// <summary>
        /// The jaw's mouth shading settings; a jaw without them gets the configured defaults.
        /// </summary>
        public void CalculateMouthShadingSettings()
        {
            if (Jaw == null)
                return;
            Jaw.smileDesignSettings ??= new Jaw.SmileDesignSettings();
            if (Jaw.smileDesignSettings.mouthShadingSettings != null)
                return;
            Jaw.smileDesignSettings.mouthShadingSettings = new Jaw.SmileDesignSettings.MouthShadingSettings() {
                FalloffDistance = DentalData.Config.ApplicationSettings.SmileDesignMouthShadingFalloffDistanceDefaultValue,
                StartOffset = DentalData.Config.ApplicationSettings.SmileDesignMouthShadingStartOffsetDefaultValue,
                MaxDarkening = DentalData.Config.ApplicationSettings.SmileDesignMouthShadingMaxDarkeningDefaultValue,
                GingivaSpecular = DentalData.Config.ApplicationSettings.SmileDesignGingivaSpecularDefault,
            };
            try
            {
                Jaw.smileDesignSettings.mouthShadingSettings.AmbientColor = System.Drawing.ColorTranslator.FromHtml(DentalData.Config.ApplicationSettings.SmileDesignMouthShadingAmbientColorNameDefaultValue);
            }
            catch (Exception)
            {
                // An unreadable colour name keeps the default colour.
            }
        }

        public void AddFacePart(ToothPart part)
        {
            if (part == null || Jaw.AllParts.Contains(part))
                return;
            Jaw.AllParts.Add(part);
            RaisePropertyChanged(nameof(FaceParts));
        }

        /// <summary>
        /// Removes the part from the jaw and the scene, with any role it had.
        /// </summary>
        public void RemovePart(ToothPart part)
        {
            if (part == null)
                return;
            if (part == SmileImage)
                SmileImage = null;
            if (part == RetractedImage)
                RetractedImage = null;
            if (part == ActiveFacePart)
                ActiveFacePart = null;
            Jaw.AllParts.Remove(part);
            Scene.RemoveObject(part);
            RaisePropertyChanged(nameof(FaceParts));
        }

        public void MarkAsSmilePart(Image2DPart image)
        {
            if (SmileImage != null && SmileImage != image)
                SmileImage.SetMeshData_Int(DataKeyImageType, null);
            image?.SetMeshData_Int(DataKeyImageType, (int)RegistrationModes.SmileImage);
            if (image != null && image == RetractedImage)
                RetractedImage = null;
            SmileImage = image;
        }

        public void MarkAsRectractedPart(Image2DPart image)
        {
            if (RetractedImage != null && RetractedImage != image)
                RetractedImage.SetMeshData_Int(DataKeyImageType, null);
            image?.SetMeshData_Int(DataKeyImageType, (int)RegistrationModes.Retracted);
            if (image != null && image == SmileImage)
                SmileImage = null;
            RetractedImage = image;
        }

        /// <summary>
        /// Takes the part as the face scan: a face scan the jaw held before is removed.
        /// </summary>
        public void MarkAsFaceScan(ToothPart part)
        {
            ToothPart previous = FaceScan;
            if (previous != null && previous != part)
                RemovePart(previous);
            AddFacePart(part);
        }

        public void MarkAsActivePart(ToothPart part)
        {
            ActiveFacePart = part;
        }

        public void MarkAsRealisticPreviewPart(Image2DPart image, string key)
        {
            image?.SetMeshData_String(DataKeyRealisticPreviewKey, key);
            RaisePropertyChanged(nameof(RealisticPreviewImages));
        }

        /// <summary>
        /// Takes the realistic preview image out of the jaw and the scene.
        /// </summary>
        public void UnmarkRealisticPreviewPart(Image2DPart image)
        {
            if (image == null)
                return;
            RemovePart(image);
            RaisePropertyChanged(nameof(RealisticPreviewImages));
        }

        public Image2DPart GetRealisticPreviewImage(string key) => RealisticPreviewImages.FirstOrDefault(p => p.GetMeshData_String(DataKeyRealisticPreviewKey) == key);

        public List<string> GetAllRealisticPreviewKeys() => RealisticPreviewImages.Select(p => p.GetMeshData_String(DataKeyRealisticPreviewKey)).Distinct().ToList();

        #endregion

        #region default view

        /// <summary>
        /// The view the photos are registered in; zero while none is set.
        /// </summary>
        public Matrix4 DefaultViewMatrix { get; set; } = Matrix4.Zero;

        /// <summary>
        /// Takes the view saved with the part as the default view (the scene's current view when the
        /// part has none); an existing default view stays unless forced.
        /// </summary>
        public void SetDefaultViewByPart(ToothPart part, bool forceChange = false)
        {
            if (part == null || (!forceChange && !DefaultViewMatrix.isZero))
                return;
            DefaultViewMatrix = part.GetMeshData_Matrix4(DataKeyDefaultView) ?? Scene.ViewMatrix;
            SaveCurrentViewAsDefaultToMeshData(part);
        }

        public void SaveCurrentViewAsDefaultToMeshData(ToothPart part)
        {
            part?.SetMeshData_Matrix4(DataKeyDefaultView, DefaultViewMatrix);
        }

        /// <summary>
        /// The rotation that turns the jaw's nasal axis into the y axis; null while the jaw has none.
        /// </summary>
        public Matrix4? GetRotationFromAxisNasalToAxisY()
        {
            Vec3? axisNasal = Jaw?.AxisNasal;
            if (axisNasal == null || axisNasal.Value.isZeroVector || axisNasal.Value.isNaN_Or_Infinity)
                return null;
            return Matrix4.Rotation(axisNasal.Value.GetNormalized(), Vec3.AxisY);
        }

        #endregion

        #region depths

        // The view depths (largest is nearest the viewer) of the jaw's parts, set by CalculateDepths.
        private double _partsViewMinZ;
        private double _partsViewMaxZ;

        /// <summary>
        /// Takes the view depths of the box of the jaw's parts other than the face parts and
        /// helpers; photos and helpers are placed relative to them.
        /// </summary>
        public void CalculateDepths()
        {
            Matrix4 view = DefaultViewMatrix.isZero ? Scene.ViewMatrix : DefaultViewMatrix;
            List<double> depths = Jaw.AllParts
                .Where(p => !IsFacePart(p) && p.PartType != ToothPartType.Helper && p.BoundingBox != null && !p.BoundingBox.IsEmpty)
                .SelectMany(p => Enumerable.Range(0, 8).Select(p.BoundingBox.GetCorner))
                .Select(c => (view * c).z)
                .ToList();
            _partsViewMinZ = depths.Count == 0 ? 0 : depths.Min();
            _partsViewMaxZ = depths.Count == 0 ? 0 : depths.Max();
        }

        /// <summary>
        /// The gingiva is freeformed in the preview: its parts change, so the photos and helpers are placed anew against
        /// the parts' depths.
        /// </summary>
        public void FreeFormGingivaOnPreviewStarted()
        {
            CalculateDepths();
        }

        public double SmileImageDepth => _partsViewMaxZ + SmileImageDepthOffset;

        public double HelperDepth => _partsViewMaxZ + HelperDepthOffset;

        public double RetractedImageDepth => _partsViewMinZ - RetractedImageDepthOffset;

        public double RealisticPreviewImageDepth => _partsViewMaxZ + RealisticPreviewImageDepthOffset;

        #endregion

        #region face features

        public Vec3 EyeLeftLocation { get; set; } = Vec3.NaN;

        public Vec3 EyeRightLocation { get; set; } = Vec3.NaN;

        public Vec3 MouthLocation { get; set; }

        public Vec3 EyeLeftLocationFaceScan { get; set; } = Vec3.NaN;

        public Vec3 EyeRightLocationFaceScan { get; set; } = Vec3.NaN;

        public Vec3 MouthLocationFaceScan { get; set; }

        /// <summary>
        /// The photo the eyes are found on: the smile photo, else the retracted one.
        /// </summary>
        public Image2DPart GetImageUsedForEyeDetection() => SmileImage ?? RetractedImage;

        #endregion

        #region photo integration

        private PhotoIntegrationData _automaticPhotoIntegrationData;
        private SmileLines _smileLines;

        public void StoreAutomaticPhotoIntegrationData(PhotoIntegrationData data)
        {
            _automaticPhotoIntegrationData = data;
        }

        public PhotoIntegrationData GetAutomaticPhotoIntegrationData() => _automaticPhotoIntegrationData;

        public void StoreSmileLines(SmileLines smileLines)
        {
            _smileLines = smileLines;
        }

        /// <summary>
        /// The smile lines found on the photo; null while none are.
        /// </summary>
        public SmileLines GetSmileLines() => _smileLines;

        #endregion

        #region report

        /// <summary>
        /// The camera, description and overview choice of each realistic preview image the report shows.
        /// </summary>
        public Dictionary<Image2DPart, CameraAssignment> CameraAssignments { get; } = new Dictionary<Image2DPart, CameraAssignment>();

        public Dictionary<Image2DPart, string> DescriptionAssignments { get; } = new Dictionary<Image2DPart, string>();

        public Dictionary<Image2DPart, bool> OnOverview { get; } = new Dictionary<Image2DPart, bool>();

        /// <summary>
        /// The smile curves among the helpers of the jaw.
        /// </summary>
        public List<ToothPart> SmileCurves => Helpers.All.OfType<HelperCurve>().Cast<ToothPart>().ToList();

        /// <summary>
        /// The background colour the scene is drawn with.
        /// </summary>
        public System.Drawing.Color CurrentScanBackColor => Scene?.BackColor ?? System.Drawing.Color.Empty;

        /// <summary>
        /// Restorations are submitted to the ortho backend as a plan (with a planning id) in the ortho mode only.
        /// </summary>
        public bool IsSubmitRestorationsEnabled => DentalData.Config.ApplicationSettings.SolverenOrthoMode;

        /// <summary>
        /// Shows the parts the report is made of (the "Report" visual setup); with redraw the scene is drawn at once.
        /// </summary>
        public Task SetupVisualization(bool redraw)
        {
            VisualSetupManager.Instance.ChangeSetup("Report");
            if (redraw)
                Scene?.EnforceDrawSoon();
            return Task.CompletedTask;
        }

        #endregion

        private void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public void Dispose()
        {
            SmilePhotoService?.Dispose();
            if (Instance == this)
                Instance = null;
        }
    }
}
