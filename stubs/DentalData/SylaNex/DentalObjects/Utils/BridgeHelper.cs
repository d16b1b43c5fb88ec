// Stand-in for the host's bridge helper (SylaNex.DentalObjects.Utils.BridgeHelper): a bridge tooth connects mesially exactly when its mesial neighbour is in the bridge; a treatment's bridges are the runs of teeth with neighbouring FDI positions whose work type is Bridge or BridgeAbutment.
using solverenScanManager;
using SylaNex.DataAccess.Model.Treatment;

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

        public class Bridge : List<ToothWork>
        {
            public Bridge(IEnumerable<ToothWork> teeth) : base(teeth) { }

            /// <summary>"first-last" tooth ids; the bool asks for the long form, which is the same here.</summary>
            public string GetBridgeIdLocalized(bool longForm) => $"{this[0].ToothId}-{this[^1].ToothId}";
        }

        public static IReadOnlyList<Bridge> GetBridgesInTreatment(Treatment treatment)
        {
            var members = treatment.ToothList
                .Where(x => x.WorkTypeString is "Bridge" or "BridgeAbutment" && int.TryParse(x.ToothId, out _))
                .OrderBy(x => int.Parse(x.ToothId))
                .ToList();
            var bridges = new List<Bridge>();
            var run = new List<ToothWork>();
            foreach (var tooth in members)
            {
                if (run.Count > 0 && int.Parse(tooth.ToothId) != int.Parse(run[^1].ToothId) + 1)
                {
                    if (run.Count > 1)
                        bridges.Add(new Bridge(run));
                    run = [];
                }
                run.Add(tooth);
            }
            if (run.Count > 1)
                bridges.Add(new Bridge(run));
            return bridges;
        }
    }
}
