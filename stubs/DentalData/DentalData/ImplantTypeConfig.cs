// Stand-in for the CAD host's DentalData.ImplantTypeConfig, a type within an implant library entry.
namespace DentalData;

public class ImplantTypeConfig : IImplantLibraryEntry
{
    string IImplantLibraryEntry.Keyword => Name;
    public string Name { get; set; }
    public string DisplayInformation { get; set; }
    public System.Drawing.Color? ReferenceColor { get; set; }

    // The subtypes of the type.
    public List<ImplantSubtypeConfig> SubtypeConfig { get; set; } = new List<ImplantSubtypeConfig>();
}
