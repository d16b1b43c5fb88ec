// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningProcessorControlBase, the base of the implant planning processor controls.
using DentalData;
namespace DentalHelperLib
{
    public abstract class ImplantPlanningProcessorControlBase : IProcessorControl
    {
        public Jaw Jaw => GetJaw();

        // Restores the visibility the control changed.
        protected virtual void ShutDownImplantProcessorControl()
        {
            RestoreVisibilityFlags();
        }
    }
}
