// Stand-in for the CAD host's DentalData.ImplantPlanning.ImplantPlanningCollisionObject: a planning part that implants must not collide with (a sinus mesh).
namespace DentalData.ImplantPlanning
{
    public class ImplantPlanningCollisionObject : ImplantPlanningToothPart
    {
        public ImplantPlanningCollisionObject(Scene scene)
        {
            Scene = scene;
        }
    }
}
