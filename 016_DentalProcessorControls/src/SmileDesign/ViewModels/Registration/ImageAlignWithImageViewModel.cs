using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that aligns the retracted photo with the smile photo; the images step names it in its subwizard.
    /// </summary>
    public class ImageAlignWithImageViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public ImageAlignWithImageViewModel()
        {
            _name = "ImageAlignWithImageViewModel";
        }
    }
}
