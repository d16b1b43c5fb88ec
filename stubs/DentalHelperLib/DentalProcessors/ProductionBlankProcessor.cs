// Stand-in for the CAD host's DentalProcessors.ProductionBlankProcessor: the step that places the production blank (material block) around the parts.
using DentalHelperLib;
using DentalNesting;

namespace DentalProcessors
{
    public class ProductionBlankProcessor : IProcessor
    {
        public ProductionBlankTypeMode ProductionBlankTypeMode { get; set; }

        // The host loads the blank library in the background; nothing is loaded here.
        public static void WaitForMaterialBlockLibraryInBackground() { }
    }
}
