using DentalData.LibraryPartInfoNS;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessors.Models.Tests;

public class FilteringTests
{
    private static ImplantConfig Config(string supplier, string display, params string[] connectionIds) => new()
    {
        SelectedLibraryEntry = new ImplantLibraryEntry { Supplier = supplier, Keyword = display },
        DisplayInformationDescriptorForSelectedWithoutKeywords = display,
        SelectedImplantConnectionIDs = connectionIds.ToList(),
    };

    private static List<ImplantConfig> Filter(IEnumerable<ImplantConfig> configs, params Func<ImplantConfig, bool>[] filters)
        => Host.Get<IFilteringService>().FilterEntries(configs, filters, CancellationToken.None).ToList();

    [Fact]
    public void FullTextMatchesSupplierDisplayOrCachedPartNumberOnceApplied()
    {
        var provider = Host.Services().BuildServiceProvider();
        var factory = provider.GetRequiredService<IImplantConfigFiltersFactoryService>();
        var acme = Config("Acme Dental", "Conical 4.1");
        var other = Config("Other", "Hex 3.5");
        other.PartInfos[ToothPartType.ImplantAbutment] = new PartInfo { PartNumber = "AB 123" };
        var configs = new[] { acme, other };
        // The part number search reads this cache, so it is refreshed before filtering.
        provider.GetRequiredService<IPartInfoService>().RefreshCache(configs, new ToothPartTypeCollection(ToothPartType.ImplantAbutment));
        var fullText = factory.CreateFullTextFilter();

        fullText.SearchString = "nothing";
        Assert.Equal(2, Filter(configs, fullText.FilterPredicate).Count); // typed, not applied yet
        // Case and spaces are ignored: "acmedental" matches "Acme Dental" and "ab123" matches "AB
        // 123".
        fullText.AppliedSearchString = "acmedental";
        Assert.Equal(new[] { acme }, Filter(configs, fullText.FilterPredicate));
        fullText.AppliedSearchString = "ab123";
        Assert.Equal(new[] { other }, Filter(configs, fullText.FilterPredicate));
    }

    [Fact]
    public void ConnectionFilterMatchesByIdPrefixAndPlatformSizeTakesPrecedence()
    {
        var factory = Host.Get<IImplantConfigFiltersFactoryService>();
        var narrow = Config("S", "narrow", "S_C_3.5");
        var wide = Config("S", "wide", "S_C_4.5");
        var foreign = Config("T", "foreign", "T_X_4.5");
        var filter = factory.CreateConnectionIDFilterModel();
        // The connection ID "S_C" matches by prefix: S_C_3.5 and S_C_4.5 pass, T_X_4.5 does not.
        filter.ImplantConnection = new ImplantConnectionModel("S", null, "C", null, "S_C", Array.Empty<ImplantConnectionPlatformSizeModel>());

        Assert.Equal(new[] { narrow, wide }, Filter(new[] { narrow, wide, foreign }, filter.FilterPredicate));
        // With a platform size set, its full ID replaces the connection prefix.
        filter.PlatformSize = new ImplantConnectionPlatformSizeModel("S", null, "C", null, "4.5", "S_C_4.5");
        Assert.Equal(new[] { wide }, Filter(new[] { narrow, wide, foreign }, filter.FilterPredicate));
    }

    [Fact]
    public void CancelledMidwayGivesNoPartialResult()
    {
        using var cancellation = new CancellationTokenSource();
        var entries = Enumerable.Range(0, 10);
        // The sixth entry cancels and still passes, so five entries have matched by then.
        Func<int, bool> cancelAtFive = i => { if (i == 5) cancellation.Cancel(); return true; };

        var result = Host.Get<IFilteringService>().FilterEntries(entries, new[] { cancelAtFive }, cancellation.Token);

        // Cancelling midway gives an empty result, not the five entries matched so far.
        Assert.Empty(result);
        // With no filters every entry comes back, even though the token is already cancelled.
        Assert.Equal(entries, Host.Get<IFilteringService>().FilterEntries(entries, Array.Empty<Func<int, bool>>(), cancellation.Token));
    }
}
