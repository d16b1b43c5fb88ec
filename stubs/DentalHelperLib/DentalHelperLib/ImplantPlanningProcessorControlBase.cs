// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningProcessorControlBase, the base of the implant planning processor controls.
using DentalData;
namespace DentalHelperLib
{
    public abstract class ImplantPlanningProcessorControlBase : IProcessorControl
    {
        public DentalData.Scene Scene => GetScene();

        public DentalData.Jaw Jaw => GetJaw();

        // The jaw's (first) DICOM scan.
        public DentalData.DicomObject DicomObject => GetJaw()?.DicomHeadScans.FirstOrDefault();

        // Restores the visibility the control changed.
        protected virtual void ShutDownImplantProcessorControl()
        {
            RestoreVisibilityFlags();
        }
    }
}
