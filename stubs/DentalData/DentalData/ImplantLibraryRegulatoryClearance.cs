// Stand-in for the CAD host's DentalData.ImplantLibraryRegulatoryClearance: market clearances ("CE;FDA") of libraries.
namespace DentalData;

public static class ImplantLibraryRegulatoryClearance
{
    /// <summary>The clearances the installed software requires, separated by ';'.</summary>
    public static string RequiredBySoftware { get; set; } = string.Empty;

    public static string DetermineMarketClearancesRequiredBySoftware(bool includeUnavailability) => RequiredBySoftware;

    /// <summary>True when the library has every required clearance and none of them is listed as unavailable;
    /// null when the library states no clearance.</summary>
    public static bool? LibraryHasRequiredRegulatoryMarketClearance(string required, string clearance, string unavailability, bool isSigned)
    {
        if (clearance is null) return null;
        var has = Split(clearance);
        var missing = Split(unavailability);
        return Split(required).All(r => has.Contains(r) && !missing.Contains(r));
    }

    /// <summary>The same for the selected library of a config.</summary>
    public static bool? LibraryHasRequiredRegulatoryMarketClearance(ImplantConfig config, string required)
        => LibraryHasRequiredRegulatoryMarketClearance(required, config.SelectedRegulatoryClearance, config.SelectedRegulatoryUnavailability, config.IsSigned);

    private static HashSet<string> Split(string s)
        => (s ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet(StringComparer.OrdinalIgnoreCase);
}
