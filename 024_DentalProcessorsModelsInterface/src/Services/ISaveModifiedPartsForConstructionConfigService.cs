/*
 * Declares read-only switches for output writing and nesting enqueueing, plus the material pattern
 * used for the nesting enqueue.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ISaveModifiedPartsForConstructionConfigService
{
    bool OutputWritingEnabled { get; }
    bool EnqueueToNesting { get; }
    string EnqueueToNestingMaterialRegex { get; }
}
