// Stand-in for the CAD host's DentalHelperLib.SpaceRulerBase: the base of the space ruler tool window.
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class SpaceRulerBase : System.Windows.Controls.UserControl
    {
        // The main viewer measured in.
        public Viewer Viewer { get; protected set; }

        // The secondary views now open that show the measurement too; the host adds and removes them.
        public List<IMeasurableSecondarySceneView> OpenMeasurableSceneViews { get; } = new List<IMeasurableSecondarySceneView>();

        public IEnumerable<IMeasurableSecondarySceneView> MeasurableSceneViews() => OpenMeasurableSceneViews;

        // The main viewer and the viewers of the open secondary views.
        public IEnumerable<Viewer> AllViewers => new[] { Viewer }.Concat(MeasurableSceneViews().Select(v => (Viewer)v.SceneSecondary)).Where(v => v != null);

        // Whether the implant planning views are open.
        public bool ImplantPlanningMode { get; set; }
    }
}
