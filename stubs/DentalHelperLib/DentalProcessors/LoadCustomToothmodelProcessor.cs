// Stand-in for the CAD host's DentalProcessors.LoadCustomToothmodelProcessor: places the teeth of a tooth library (the smile design's library teeth).
using DentalHelperLib;

namespace DentalProcessors
{
    public class LoadCustomToothmodelProcessor : IProcessor
    {
        public bool OverrideIsCompatibleWithSmileDesignOpenFlag { get; set; }
        public bool ConsiderSegmentedTeethForPlacement { get; set; }
        public bool? OrthoPlanningMode { get; set; }
    }
}
