// Stand-in for the CAD host's DentalProcessors.ModelDigitalWaxupProcessor: saves the jaws' model scans as digital wax-up files; the saving is the host's.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelDigitalWaxupProcessor : IProcessor
    {
        // The files the upper and lower model are saved to.
        public string UpperPath { get; set; }
        public string LowerPath { get; set; }
    }
}
