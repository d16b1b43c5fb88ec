// Stand-in for the CAD host's DentalData.ImplantLibraryEntry.
namespace DentalData;

public class ImplantLibraryEntry : IImplantLibraryEntry
{
    public string Keyword { get; set; }
    public string Supplier { get; set; }
    public string Version { get; set; }
    public string DisplayInformation { get; set; }
    public ImplantLibraryType LibraryType { get; set; }
}
