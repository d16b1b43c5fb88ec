// Stand-in for the CAD host's DentalProcessors.StockAbutmentEditProcessor, the mesh editor on a stock abutment.
namespace DentalProcessors
{
    public class StockAbutmentEditProcessor : MeshEditProcessor
    {
    }
}
