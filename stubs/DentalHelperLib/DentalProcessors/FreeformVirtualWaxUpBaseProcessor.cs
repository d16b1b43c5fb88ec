// Stand-in for the CAD host's DentalProcessors.FreeformVirtualWaxUpBaseProcessor: freeforms the virtual wax-up base (the
// kernel is the host's); parts record that it was used on them.
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformVirtualWaxUpBaseProcessor : FreeformProcessor
    {
        // Adapting the gingiva around thimble crowns is the host's geometry kernel; nothing is adapted here.
        public static RetVal AdaptGingivaToAllowInsertionOfPossibleThimbleCrownParts(DentalData.ToothPart part, DentalBaseDotNet.AsyncOperationWatchDog watchDog) => RetVal.NOT_INITIALIZED;

        // The parts the gingiva adaptation to thimble crowns changed: none here.
        public List<DentalData.ToothPart> runGingivaAapterToTCsFunction() => new List<DentalData.ToothPart>();
    }
}
