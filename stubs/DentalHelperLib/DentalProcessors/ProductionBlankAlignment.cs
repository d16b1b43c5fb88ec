// Stand-in for the CAD host's DentalProcessors.ProductionBlankAlignment: the alignment of a prosthetic production blank (a licensed
// feature).
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public static class ProductionBlankAlignment
    {
        // The jaw's production blank alignment object (upper or lower); the host's alignment objects are absent: none.
        public static ViewerObject GetProstheticProductionBlankAlignmentObject(Jaw jaw, bool upper) => null;

        // Whether the licence allows the production blank alignment: the licence stand-in refuses.
        public static bool? IsProductionBlankAlignmentAllowedByLicense(bool showMessage) => false;
    }
}
