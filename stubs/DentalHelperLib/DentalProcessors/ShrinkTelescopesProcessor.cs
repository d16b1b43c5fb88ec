// Stand-in for the CAD host's DentalProcessors.ShrinkTelescopesProcessor: the processor that shrinks telescopes (the kernel is the host's).
using DentalHelperLib;

namespace DentalProcessors
{
    public class ShrinkTelescopesProcessor : IProcessor
    {
    }
}
