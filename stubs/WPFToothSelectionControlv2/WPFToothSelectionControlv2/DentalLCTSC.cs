// Stand-in for the CAD host's licence initialisation (WPFToothSelectionControlv2.DentalLCTSC): there is no licence here, so it always refuses.
namespace WPFToothSelectionControlv2
{
    public static class DentalLCTSC
    {
        public static void Init(uint productId)
        {
            throw new UnauthorizedAccessException("No licence for product " + productId + ".");
        }
    }
}
