/*
 * Declares nesting queue operations: filtering merged parts with possible user confirmation,
 * enqueueing saved parts by a material pattern, finding candidate parts, and a queue-usage switch.
 */
namespace DentalProcessors.Models.Interface.Nesting.Services;

public interface INestingEnqueueService
{
    List<ToothPart> CheckMergedPartsProcessorUsedForAllIfNotAskUser(List<ToothPart> parts);

    void Enqueue(IEnumerable<ToothPart> modifiedSavedParts, string materialRegex);

    /// <summary>
    /// Both restriction parameters default to null, so a plain call passes no part-type filter and
    /// no start location.
    /// </summary>
    List<ToothPart> FindPossiblePartsForNesting(List<Tooth> applicableTeeth, List<ToothPartType> restrictToThesePartTypes = null, ObjectPartInfo startLocationInfo = null);

    bool UseNestingQueue();
}
