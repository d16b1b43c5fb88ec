namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

/// <summary>
/// Part numbers of the library parts of implant configs, read once and cached.
/// </summary>
public interface IPartInfoService
{
    void RefreshCache(IEnumerable<ImplantConfig> configs, ToothPartTypeCollection partTypes);

    IReadOnlyDictionary<ToothPartType, DentalData.LibraryPartInfoNS.PartInfo> GetPartInfos(ImplantConfig config);

    IEnumerable<string> GetAllCachedPartNumbersFor(ImplantConfig config, ToothPartTypeCollection partTypes);
}
