// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningEventArgs: names the implant planning view an event is about.
namespace DentalHelperLib
{
    public class ImplantPlanningEventArgs : EventArgs
    {
        public ImplantPlanningView ipv;
    }
}
