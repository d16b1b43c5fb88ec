using System.Collections.Concurrent;
using DentalData.LibraryPartInfoNS;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <summary>
/// Keeps the part infos of implant configs. Part numbers are answered from the cache only, which
/// RefreshCache fills; GetPartInfos reads and caches a config on demand.
/// </summary>
public class PartInfoService : IPartInfoService
{
    private readonly ConcurrentDictionary<ImplantConfig, IReadOnlyDictionary<ToothPartType, PartInfo>> cache = new();

    public IReadOnlyDictionary<ToothPartType, PartInfo> GetPartInfos(ImplantConfig config)
        => cache.GetOrAdd(config, c => new Dictionary<ToothPartType, PartInfo>(c.PartInfos));

    public void RefreshCache(IEnumerable<ImplantConfig> configs, ToothPartTypeCollection partTypes)
    {
        // The infos of the given types are read again; those of the other types stay cached.
        foreach (var config in configs)
        {
            cache.AddOrUpdate(config, c => new Dictionary<ToothPartType, PartInfo>(c.PartInfos),
                (c, cached) => cached.Where(p => !partTypes.Contains(p.Key)).Concat(c.PartInfos.Where(p => partTypes.Contains(p.Key)))
                    .ToDictionary(p => p.Key, p => p.Value));
        }
    }

    public IEnumerable<string> GetAllCachedPartNumbersFor(ImplantConfig config, ToothPartTypeCollection partTypes)
        => cache.TryGetValue(config, out var infos)
            ? infos.Where(p => partTypes.Contains(p.Key) && !string.IsNullOrWhiteSpace(p.Value.PartNumber)).Select(p => p.Value.PartNumber)
            : Enumerable.Empty<string>();
}
