/*
 * Message carrying the name of a step to activate.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class ActivateStepMessage : StepMessageBase
    {
        public ActivateStepMessage(string affectedStepName) : base(affectedStepName)
        {
        }
    }
}
