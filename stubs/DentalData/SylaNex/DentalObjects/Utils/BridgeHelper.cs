// Stand-in for the host's bridge helper (SylaNex.DentalObjects.Utils.BridgeHelper): a bridge tooth connects mesially exactly when its mesial neighbour is in the bridge.
using solverenScanManager;

namespace SylaNex.DentalObjects.Utils
{
    public static class BridgeHelper
    {
        public static void ProceedConnectorsInBridge(ToothBridge bridge)
        {
            foreach (var tooth in bridge.Teeth)
            {
                string mesial = ToothServices.GetMesialToothIdForTooth(tooth.ToothId);
                tooth.MesialConnector = bridge.Teeth.Any(t => t.ToothId == mesial);
            }
        }
    }
}
