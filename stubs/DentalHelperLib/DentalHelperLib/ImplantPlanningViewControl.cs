// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningViewControl: the measurable view showing one implant planning view.
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class ImplantPlanningViewControl : MeasurableSecondarySceneViewControl
    {
        public ImplantPlanningView ImplantPlanningView { get; set; }

        // A point of the main scene in the planning view's scene.
        public override Vec3 GetSecondaryCoordinate(Vec3 primary) => ImplantPlanningView == null ? primary : ImplantPlanningView.MatrixSecondaryToPrimary.Inverse() * primary;
    }
}
