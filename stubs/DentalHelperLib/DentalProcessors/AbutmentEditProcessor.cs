// Stand-in for the CAD host's DentalProcessors.AbutmentEditProcessor, the abutment editing step, shown in the same control as the design step.
namespace DentalProcessors
{
    public class AbutmentEditProcessor : AbutmentProcessor
    {
        public override string ControlTypeName
        {
            get => "DentalProcessorControls.AbutmentProcessorControl";
            set { }
        }
    }
}
