// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningProcessorControlBase, the base of the implant planning processor controls.
namespace DentalHelperLib
{
    public abstract class ImplantPlanningProcessorControlBase : IProcessorControl
    {
        // Restores the visibility the control changed.
        protected virtual void ShutDownImplantProcessorControl()
        {
            RestoreVisibilityFlags();
        }
    }
}
