// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane (a reference plane part of the implant planning).
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningGeneralReferencePlane : ToothPart
    {
        public ImplantPlanningGeneralReferencePlane()
        {
        }

        // A plane part with the mesh of the given object, in the scene.
        public ImplantPlanningGeneralReferencePlane(DentalBaseDotNet.ViewerObject mesh, Scene scene)
            : base(ToothPartType.GeneralPlane, scene)
        {
            CopyMeshFrom(mesh);
        }

        public string ReferencePlaneName { get; set; }

        // The size factor the plane's matrix was scaled by.
        public double scale { get; set; }

        // Whether the plane is the bone reduction plane of the upper jaw (true) or the lower jaw (false); null for another plane.
        public bool? boneReductionPlaneUpper { get; set; }
    }
}
