// Stand-in for the CAD host's DentalHelperLib.Service.IDownloadLibrariesService (library download manager or web site).
namespace DentalHelperLib.Service;

public interface IDownloadLibrariesService
{
    // True when a download was started, false or null when not.
    Task<bool?> ShowDownloadManagerOrWebsite(string url, string actionKey, IDentalCADWindow owner, AsyncAwaitHelper asyncAwaitHelper, bool showMessageIfNotModal);

    // appendParamsForShowOnlyCategories: the categories the download manager shows only (';'-separated), null for all.
    Task<bool?> ShowDownloadManagerOrWebsite(string url, string actionKey, IDentalCADWindow owner, AsyncAwaitHelper asyncAwaitHelper, bool showMessageIfNotModal, string appendParamsForShowOnlyCategories);
}
