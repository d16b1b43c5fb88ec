// Stand-in for the CAD host's DentalData.SurgicalGuide.Sleeve (a guide sleeve library entry).
using System.Windows.Media.Imaging;

namespace DentalData.SurgicalGuide;

public class Sleeve : ILibraryGeneralData
{
    public string Supplier { get; set; }

    public BitmapSource SupplierIconSource { get; set; }

    public List<string> KeywordAndDisplayInformations { get; set; }
}
