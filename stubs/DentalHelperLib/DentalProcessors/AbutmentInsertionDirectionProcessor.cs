// Stand-in for the CAD host's DentalProcessors.AbutmentInsertionDirectionProcessor, the insertion direction step of abutments.
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentInsertionDirectionProcessor : IProcessor
    {
    }
}
