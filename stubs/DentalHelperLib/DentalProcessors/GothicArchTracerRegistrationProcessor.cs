// Stand-in for the CAD host's DentalProcessors.GothicArchTracerRegistrationProcessor: the processor the gothic arch tracer registration control runs for.
namespace DentalProcessors
{
    public class GothicArchTracerRegistrationProcessor : DentalHelperLib.IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.GothicArchTracer.GothicArchTracerRegistrationControl";

        // Whether the jaw scans were registered to the tracer in this step.
        public bool Registered { get; set; }
    }
}
