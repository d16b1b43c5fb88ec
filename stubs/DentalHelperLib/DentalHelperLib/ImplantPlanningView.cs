// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningView: a secondary (slice) view of the implant planning.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ImplantPlanningView
    {
        public Scene SceneSecondary { get; set; } = new Scene();

        public bool IsPanoramic { get; set; }

        public ImplantPlanningViewType ImplantPlanningViewType { get; set; }

        public ViewerObject CutTextureObject { get; set; }

        public ViewerObject CutTextureObjectPrimary { get; set; }

        public ViewerCanvas SceneSecondaryCanvas { get; set; } = new ViewerCanvas();

        public bool DisableMouseWheelBrigthnessContrastModification { get; set; }

        public ViewerObject AddObject(ViewerObject obj)
        {
            SceneSecondary.AddObject(obj);
            return obj;
        }
    }
}
