// Stand-in for the CAD host's DentalProcessors.ProstheticBaseAdaptToToothPocketMicroblogging: adjusts prosthetic bases to the bridge connectors of their teeth (the adjustment is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public static class ProstheticBaseAdaptToToothPocketMicroblogging
    {
        public const string OpeningPolyfaceExtensionDataKey = nameof(OpeningPolyfaceExtensionDataKey);

        // Nothing is adjusted here.
        public static RetVal AdjustToProstheticBaseBridgeConnectors(List<ToothPart> prostheticBases, TotalProsthesisToothPocketsProcessor.AdaptToProstheticBaseBridgeConnectorsCompletePocketHandling pocketHandling, bool simulationOnly)
            => RetVal.NOT_INITIALIZED;
    }
}
