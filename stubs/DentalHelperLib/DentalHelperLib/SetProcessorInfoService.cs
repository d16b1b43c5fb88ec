// Stand-in for the CAD host's processor info service, which applies a processor's entry of the wizard or context
// menu configuration. The configuration file format is the host's; here only a given priority override is applied.
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;

namespace DentalHelperLib;

public class SetProcessorInfoService : ISetProcessorInfoService
{
    public void ApplyProcessorInfo(IIProcessor processor, string processorInfoFilePath, int? overrideHighPriorityValueWithThis)
        => ApplyProcessorInfo(processor, (object)processorInfoFilePath, overrideHighPriorityValueWithThis);

    public void ApplyProcessorInfo(IIProcessor processor, object info, int? overrideHighPriorityWithThis = null)
    {
        if (overrideHighPriorityWithThis is int priority && processor is IProcessor p)
        {
            p.HighPriority = priority;
        }
    }
}
