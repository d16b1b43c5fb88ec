// Stand-in for the CAD host's DentalProcessors.AbutmentProductionBlankProcessor: the production blank step of abutments (shown by the same control).
namespace DentalProcessors
{
    public class AbutmentProductionBlankProcessor : ProductionBlankProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.ProductionBlankProcessorControl";
    }
}
