// Stand-in for the CAD host's DentalProcessors.AbutmentBottomProcessor: the maximum angulation comes from the abutment
// library data, which is absent here, so it is unknown (NaN).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentBottomProcessor : IProcessor
    {
        public static double GetMaxAngulationAbutment(Tooth tooth, bool withAdditionalLimit) => double.NaN;
    }
}
