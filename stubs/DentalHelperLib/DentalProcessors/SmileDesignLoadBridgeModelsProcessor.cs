// Stand-in for the CAD host's DentalProcessors.SmileDesignLoadBridgeModelsProcessor: the bridge model placement the smile design uses.
namespace DentalProcessors
{
    public class SmileDesignLoadBridgeModelsProcessor : LoadBridgeModelsProcessor
    {
        public bool OverrideIsCompatibleWithSmileDesignOpenFlag { get; set; }
        public bool AssumeAllTeethAsSelectedInApplicableTeeth { get; set; }
    }
}
