/*
 * Holds crown search results as items, each pairing an id with its generation results.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record FindCrownsResponse(IReadOnlyCollection<FindCrownsResponse.Item> Items)
{
    public record Item(string Id, IReadOnlyList<MultiCrownGenerationResult> Results);
}
