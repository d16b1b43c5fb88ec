/*
 * Message carrying the name of a step after it was deactivated.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class AfterDeactivatedStepMessage : StepMessageBase
    {
        public AfterDeactivatedStepMessage(string affectedStepName) : base(affectedStepName)
        {
        }
    }
}
