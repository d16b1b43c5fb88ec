// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningView: a secondary (slice) view of the implant planning.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ImplantPlanningView
    {
        public Scene SceneSecondary { get; set; } = new Scene();

        public bool IsPanoramic { get; set; }

        // Whether the view follows an implant (its section moves with the implant).
        public bool IsImplantDependent { get; set; }

        // The section plane of the view.
        public Vec3 SecondaryNormal { get; set; }

        public Vec3 SecondaryCenter { get; set; }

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
    }
}
