using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that draws the lip curve on the smile photo; the images step names it in its subwizard.
    /// </summary>
    public class ImageDrawLipCurveViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public ImageDrawLipCurveViewModel()
        {
            _name = "ImageDrawLipCurveViewModel";
        }
    }
}
