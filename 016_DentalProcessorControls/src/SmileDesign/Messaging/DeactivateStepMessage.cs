/*
 * Message carrying the name of a step to deactivate.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class DeactivateStepMessage : StepMessageBase
    {
        public DeactivateStepMessage(string affectedStepName) : base(affectedStepName)
        {
        }
    }
}
