/*
 * Message carrying the name of a step about to be activated.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class BeforeActivateStepMessage : StepMessageBase
    {
        public BeforeActivateStepMessage(string affectedStepName) : base(affectedStepName)
        {
        }
    }
}
