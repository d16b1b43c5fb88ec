// Stand-in for the CAD host's DentalData.ImplantLibraryEntry: an implant library entry and its folder.
namespace DentalData;

public class ImplantLibraryEntry : IImplantLibraryEntry
{
    public string Keyword { get; set; }
    public string SupplierLink { get; set; }
    public string Supplier { get; set; }
    public string Version { get; set; }
    public string DisplayInformation { get; set; }
    public System.Drawing.Color? ReferenceColor { get; set; }
    public ImplantLibraryType LibraryType { get; set; }
    public string FullDirectoryName { get; set; }
    public System.Windows.Media.Imaging.BitmapSource SupplierIconSource { get; set; }

    // The types of the entry.
    public List<ImplantTypeConfig> TypeConfig { get; set; } = new List<ImplantTypeConfig>();

    // Whether the entry's implants are zygomatic implants.
    public bool IsZygomatic { get; set; }
}
