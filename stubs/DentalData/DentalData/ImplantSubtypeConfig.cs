// Stand-in for the CAD host's DentalData.ImplantSubtypeConfig, a subtype within an implant type.
namespace DentalData;

public class ImplantSubtypeConfig : IImplantLibraryEntry
{
    string IImplantLibraryEntry.Keyword => Name;
    public string Name { get; set; }
    public string DisplayInformation { get; set; }
    public System.Drawing.Color? ReferenceColor { get; set; }
}
