/*
 * Static string tokens for the main and registration wizards, readonly rather than const.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public static class MessageTokens
    {
        public static readonly string MainWizard = "MainWizard";

        public static readonly string RegistrationWizard = "RegistrationWizard";
    }
}
