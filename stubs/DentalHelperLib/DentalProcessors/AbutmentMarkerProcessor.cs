// Stand-in for the CAD host's DentalProcessors.AbutmentMarkerProcessor: matches abutment scan markers to library parts.
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentMarkerProcessor : IProcessor
    {
    }
}
