// Stand-in for the CAD host's DentalHelperLib.CollisionDetectionService: the collision test of implant planning parts and its colouring (host geometry).
using DentalData;
using DentalData.ImplantPlanning;

namespace DentalHelperLib
{
    public static class CollisionDetectionService
    {
        public static void ApplyAcceptedCollisionValue(ImplantPlanningToothPart part, bool accepted, bool updateColor)
        {
        }

        public static void RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection parts, Jaw jaw, Scene scene)
        {
        }

        // Tells the user the collision results the parts hold and whether planning may go on; the host's collision results are
        // absent, so no collision is found (true).
        public static bool RunCollisionDetectionForNonInvasiveCollisionAndInformUserAboutResult(Jaw jaw, List<ToothPart> parts) => true;
    }
}
