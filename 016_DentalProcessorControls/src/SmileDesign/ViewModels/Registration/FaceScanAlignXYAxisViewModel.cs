using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that turns the face scan upright in the view; the images step names it in its subwizard.
    /// </summary>
    public class FaceScanAlignXYAxisViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public FaceScanAlignXYAxisViewModel()
        {
            _name = "FaceScanAlignXYAxisViewModel";
        }
    }
}
