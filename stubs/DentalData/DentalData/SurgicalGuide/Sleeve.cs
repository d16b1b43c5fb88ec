// Stand-in for the CAD host's DentalData.SurgicalGuide.Sleeve (a guide sleeve library entry).
using System.Windows.Media.Imaging;

namespace DentalData.SurgicalGuide;

public class Sleeve : ILibraryGeneralData
{
    public string Supplier { get; set; }

    public BitmapSource SupplierIconSource { get; set; }

    public List<string> KeywordAndDisplayInformations { get; set; }

    public string SleeveName { get; set; }

    public string SupplierLink { get; set; }

    // Whether the sleeve needs a drill protocol; null when its library does not say.
    public bool? HasDrillProtocol { get; set; }

    public bool IsSignedAndOfIntegrity { get; set; }

    public string CAMDescriptorForSelected { get; set; }
    public string DisplayInformationDescriptorForSelectedWithoutKeywords { get; set; }

    // The library entry the sleeve was loaded from.
    public ImplantConfig GenericLibraryEntrySource { get; set; }

    // A universal sleeve fits every implant; PositionOffset is its offset (mm) along the implant axis.
    public bool? IsUniversal { get; set; }
    public double PositionOffset { get; set; }

    // The implants (compatibility or implant IDs) the sleeve fits; compatible when the implant's ID is among them.
    public List<string> CompatibleImplants { get; set; } = new List<string>();

    public bool IsCompatiblToImplant(string kitKeyword, ImplantConfig implant) => implant != null && CompatibleImplants.Contains(implant.GetCompatibilityIDOrImplantID());
}
