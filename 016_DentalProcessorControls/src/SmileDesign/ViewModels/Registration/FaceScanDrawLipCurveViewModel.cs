using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that draws the lip curve on the face scan; the images step names it in its subwizard.
    /// </summary>
    public class FaceScanDrawLipCurveViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public FaceScanDrawLipCurveViewModel()
        {
            _name = "FaceScanDrawLipCurveViewModel";
        }
    }
}
