/*
 * Message carrying the name of a step after it was activated.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class AfterActivatedStepMessage : StepMessageBase
    {
        public AfterActivatedStepMessage(string affectedStepName) : base(affectedStepName)
        {
        }
    }
}
