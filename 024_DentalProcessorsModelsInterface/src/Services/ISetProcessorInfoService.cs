/*
 * Declares applying processor info from either a file path or an info object. The object overload
 * makes the priority override optional, while the path overload requires it.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ISetProcessorInfoService
{
    void ApplyProcessorInfo(IIProcessor processor, string processorInfoFilePath, int? overrideHighPriorityValueWithThis);
        
    void ApplyProcessorInfo(IIProcessor processor, object info, int? overrideHighPriorityWithThis = null);
}
