// Stand-in for the CAD host's processor type helpers (DentalProcessors): the processor whose designs a processor type applies to.
namespace DentalProcessors
{
    public static class ProcessorTypeExtensions
    {
        // The processor type that made the designs this type works on: the host maps a few types to their designers; none is
        // mapped here, so the type itself.
        public static Type ApplicableDesignerProcessor(this Type processorType) => processorType;
    }
}
