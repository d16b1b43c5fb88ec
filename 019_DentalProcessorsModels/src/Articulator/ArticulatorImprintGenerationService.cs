using DentalProcessors.Models.Interface.Articulator;

namespace DentalProcessors.Models.Articulator;

/// <summary>
/// Combines the jaw's articulator movement paths into one all-chewing-movements result for the side whose imprint is wanted.
/// </summary>
internal class ArticulatorImprintGenerationService : IArticulatorImprintGenerationService
{
    public ArticulatorResult GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(Jaw jaw, bool forUpperJawOrLowerJaw,
        bool cacheInJawArticulatorResults, bool? generateImprintMeshFlagWhereNullMeansSameStatusAsInput, bool showMeshIfGenerated,
        AsyncOperationWatchDog watchDogForCancel, bool forceUpdate)
    {
        if (!forceUpdate && jaw.ArticulatorResults.TryGetValue(ArticulatorMovementType.AllChewingMovements, out var existing)
            && existing.IsDynamicImprintRangeImageOfUpperJaw == forUpperJawOrLowerJaw)
        {
            return existing;
        }
        var paths = jaw.ArticulatorResults.Where(r => r.Key != ArticulatorMovementType.AllChewingMovements && r.Value.MovementTransformations != null)
            .Select(r => r.Value).ToList();
        if (paths.Count == 0 || watchDogForCancel?.CancelNow == true)
        {
            return null;
        }
        // The imprint range image is swept from these movements by the host's geometry kernel, which is not part of this
        // suite: the combined result carries the movements.
        var combined = new ArticulatorResult
        {
            CreatedByAutoArticulator = paths.All(p => p.CreatedByAutoArticulator),
            MovementTransformations = paths.SelectMany(p => p.MovementTransformations).ToList(),
            IsDynamicImprintRangeImageOfUpperJaw = forUpperJawOrLowerJaw,
        };
        if (cacheInJawArticulatorResults)
        {
            jaw.SetArticulatorResult(ArticulatorMovementType.AllChewingMovements, combined);
        }
        return combined;
    }
}
