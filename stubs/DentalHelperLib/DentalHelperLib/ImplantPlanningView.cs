// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningView: a secondary (slice) view of the implant planning.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ImplantPlanningView
    {
        public Scene SceneSecondary { get; set; } = new Scene();

        public bool IsPanoramic { get; set; }

        public VoxelationObject.VisualizationMode DicomVisualizationMode { get; set; }

        // The host moves the view's section with the transformed DICOM object; the stand-in draws no section.
        public void UpdateViewAfterPrimaryDicomObjectWasTransformed(Matrix4 transformation) { }

        // Whether the view follows an implant (its section moves with the implant).
        public bool IsImplantDependent { get; set; }

        // The section plane of the view.
        public Vec3 SecondaryNormal { get; set; }

        public Vec3 SecondaryCenter { get; set; }

        // The in-plane axes of the section.
        public Vec3 SecondaryDirectionRight { get; set; }

        public Vec3 SecondaryDirectionUp { get; set; }

        // The copy shown in this view of each object of the primary scene.
        public Dictionary<ViewerObject, ViewerObject> SecondaryObjects { get; } = new Dictionary<ViewerObject, ViewerObject>();

        // The transformation from this view's scene into the primary scene.
        public Matrix4 MatrixSecondaryToPrimary { get; set; } = Matrix4.Identity;

        public Vec3 GetPrimaryCoordinate(Vec3 secondary) => MatrixSecondaryToPrimary * secondary;

        public enum ProjectionOption
        {
            Oblique,
        }

        public Vec3 GetPrimaryCoordinate(Vec3 secondary, ProjectionOption option) => GetPrimaryCoordinate(secondary);

        // Centers the view's section on the position.
        public void SetFocusToPosition(Vec3 position) => SecondaryCenter = position;

        public void RemoveObject(ViewerObject obj) => SceneSecondary.RemoveObject(obj);

        public ViewerObject GetPrimary(ViewerObject secondary) => SecondaryObjects.FirstOrDefault(p => p.Value == secondary).Key;

        public ViewerObject GetSecondary(ViewerObject primary) => SecondaryObjects.TryGetValue(primary, out var secondary) ? secondary : null;

        public ImplantPlanningViewType ImplantPlanningViewType { get; set; }

        public ViewerObject CutTextureObject { get; set; }

        public ViewerObject CutTextureObjectPrimary { get; set; }

        public ViewerCanvas SceneSecondaryCanvas { get; set; } = new ViewerCanvas();

        // The DICOM data shown in the view.
        public DicomObject DicomObject { get; set; }

        // Sizes the cut texture to the DICOM object; there is no renderer here.
        public void AdjustCutTextureSizeToCoverDicomObject() { }

        public bool DisableMouseWheelBrigthnessContrastModification { get; set; }

        public ViewerObject AddObject(ViewerObject obj)
        {
            SceneSecondary.AddObject(obj);
            return obj;
        }

        // Hides the view's cursor indicator while an object is dragged in it.
        public bool HideCursorIndicator { get; set; }

        // The slice thickness (mm) of the view.
        public double SecondaryViewSliceThickness { get; set; }

        // The view's bone level indicator of the focused implant.
        public ViewerObject boneLevelIndicator { get; set; }

        // The manipulation hints and the outlining are the host's rendering.
        public void UpdateManipulationHintsAndOrientationPreview(ManipulationHintType hintType) { }

        public void UpdateOutliningRenderEffect() { }

        // The view follows the focused implant: its section is centred on it (the re-slicing is the host's rendering).
        public void UpdateImplantFocus(bool updateSlice = true, bool redraw = true)
        {
            if (ImplantPlanningHelper.FocusedImplant != null)
                SetFocusToPosition(ImplantPlanningHelper.FocusedImplant.GetCenter());
        }
        // Set while the user freeforms in another view, so this view leaves the mouse alone.
        public bool OtherFreeformingOngoing { get; set; }

        // The rotation widget objects of the view; none without the host's widgets.
        public List<DentalBaseDotNet.ViewerObject> customRotationWidget { get; } = new List<DentalBaseDotNet.ViewerObject>();
    }
}
