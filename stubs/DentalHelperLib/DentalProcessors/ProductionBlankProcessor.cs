// Stand-in for the CAD host's DentalProcessors.ProductionBlankProcessor, the production blank step.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProductionBlankProcessor : IProcessor
    {
        // The host loads the blank library in the background; nothing is loaded here.
        public static void WaitForMaterialBlockLibraryInBackground() { }
    }
}
