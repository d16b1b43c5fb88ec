// Stand-in for the CAD host's DentalProcessors.LoadBridgeModelsProcessor: places library bridge models on the teeth of scan cases.
using DentalHelperLib;

namespace DentalProcessors
{
    public class LoadBridgeModelsProcessor : IProcessor
    {
        public bool? OrthoPlanningMode { get; set; }
    }
}
