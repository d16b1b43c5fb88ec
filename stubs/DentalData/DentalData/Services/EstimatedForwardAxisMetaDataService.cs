// Stand-in for the CAD host's DentalData.Services.EstimatedForwardAxisMetaDataService: keeps the saved axes per tooth part in memory.
using System.Runtime.CompilerServices;

namespace DentalData.Services;

public class EstimatedForwardAxisMetaDataService : IEstimatedForwardAxisMetaDataService
{
    public static EstimatedForwardAxisMetaDataService DefaultInstance { get; } = new EstimatedForwardAxisMetaDataService();

    readonly ConditionalWeakTable<ToothPart, EstimatedForwardAxisMetaData> saved = new();

    public EstimatedForwardAxisMetaData Load(ToothPart toothPart)
        => toothPart != null && saved.TryGetValue(toothPart, out var data) ? data : null;

    public void Save(ToothPart toothPart, EstimatedForwardAxisMetaData data) => saved.AddOrUpdate(toothPart, data);
}
