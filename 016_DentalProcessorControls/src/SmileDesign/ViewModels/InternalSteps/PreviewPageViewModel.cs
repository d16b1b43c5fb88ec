using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    /// <summary>
    /// The preview step of the main wizard; its debug view shows it.
    /// </summary>
    public class PreviewPageViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.MainWizard;

        public PreviewPageViewModel()
        {
            _name = "PreviewPageModel";
        }
    }
}
