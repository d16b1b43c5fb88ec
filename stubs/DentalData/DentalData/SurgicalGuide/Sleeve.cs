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
}
