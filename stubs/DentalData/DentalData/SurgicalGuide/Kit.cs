// Stand-in for the CAD host's DentalData.SurgicalGuide.Kit (a surgical kit library entry).
using System.Windows.Media.Imaging;

namespace DentalData.SurgicalGuide;

public class Kit : ILibraryGeneralData
{
    public string Supplier { get; set; }

    public BitmapSource SupplierIconSource { get; set; }

    public string KeywordAndDisplayInformation { get; set; }
}
