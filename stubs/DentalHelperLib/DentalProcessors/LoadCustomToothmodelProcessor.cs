// Stand-in for the CAD host's DentalProcessors.LoadCustomToothmodelProcessor: places the teeth of a tooth library (the smile design's library teeth).
using DentalHelperLib;

namespace DentalProcessors
{
    public class LoadCustomToothmodelProcessor : IProcessor
    {
    }
}
