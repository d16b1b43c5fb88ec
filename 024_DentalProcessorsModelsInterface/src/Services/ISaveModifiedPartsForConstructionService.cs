/*
 * Declares saving modified parts for construction under a processor context, cancellable through a
 * watchdog, with a bool result.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ISaveModifiedPartsForConstructionService
{
    bool SaveModifiedParts(string processorContext, ToothPartTypeCollection modifiedPartTypes, IEnumerable<ToothPart> modifiedParts, AsyncOperationWatchDog cancellationToken);
}
