/*
 * Abstract base for step messages, holding the affected step name set once by the constructor.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public abstract class StepMessageBase
    {
        public string AffectedStepName { get; }

        protected StepMessageBase(string affectedStepName)
        {
            AffectedStepName = affectedStepName;
        }
    }
}
