// Stand-in for the CAD host's DentalProcessors.ModelDieWithBoreProcessor: its gingiva masks (the model builder step of dies with bores).
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelDieWithBoreProcessor : IProcessor
    {
        // The gingiva mask around one die; invalid when its margin could not be used.
        public class GingivaMask
        {
            public bool IsInvalid { get; set; }
        }
    }
}
