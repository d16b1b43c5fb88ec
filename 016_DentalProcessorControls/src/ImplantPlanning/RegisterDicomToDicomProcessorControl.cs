using DentalHelperLib;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// The control of the CT-to-CT registration (a second DICOM scan registered onto the first); its evaluation tab
    /// asks it whether to go on.
    /// </summary>
    public class RegisterDicomToDicomProcessorControl : ImplantPlanningProcessorControlBase
    {
        // Set while the user chooses the further objects the registration moves along.
        public bool PauseAsyncOperation { get; set; }

        // Goes on only when no choice of further objects to transform is open.
        public bool ProceedInCaseUserIgnoresCriticalAdditionalPartsToTransformOnDemand()
        {
            return Processor != null && !PauseAsyncOperation;
        }
    }
}
