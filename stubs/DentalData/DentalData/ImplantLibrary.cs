// Stand-in for the CAD host's DentalData.ImplantLibrary, the installed implant library.
namespace DentalData;

public static class ImplantLibrary
{
    public static List<ImplantLibraryEntry> Entries { get; set; }
    public static bool IsInitialized { get; private set; }

    // The host reads the library files here; the stand-in only marks the library as initialised.
    public static void Initialize() => IsInitialized = true;
    public static HashSet<ImplantLibraryEntry> SignedEntries { get; } = new();
    public static HashSet<ImplantLibraryEntry> UnsignedWarningsShown { get; } = new();

    public static bool IsSigned(ImplantLibraryEntry entry, bool warnIfNot) => entry != null && SignedEntries.Contains(entry);
    public static void ResetUnsignedWarningMessages() => UnsignedWarningsShown.Clear();

    // The configuration's selection as the loaded library has it (matched by the entry's keyword); null when the library no
    // longer has the entry. With allowOtherVersion an entry of another version matches too.
    public static ImplantConfig FindAvailableImplantConfig(ImplantConfig config, bool allowOtherVersion)
    {
        var entry = Entries?.FirstOrDefault(e => e.Keyword == config?.SelectedLibraryEntry?.Keyword
                                                 && (allowOtherVersion || e.Version == config.SelectedLibraryEntry.Version));
        if (entry == null)
            return null;
        var found = config.Clone();
        found.SelectedLibraryEntry = entry;
        return found;
    }
}
