// Stand-in for the CAD host's DentalData.SurgicalGuide.Kit (a surgical kit library entry).
using System.Windows.Media.Imaging;

namespace DentalData.SurgicalGuide;

public class Kit : ILibraryGeneralData
{
    public string Supplier { get; set; }

    public BitmapSource SupplierIconSource { get; set; }

    public DentalConfig.GenericLibrary.KeywordAndDisplayInformation? KeywordAndDisplayInformation { get; set; }

    public string SupplierLink { get; set; }

    // A generic kit belongs to no supplier.
    public bool IsGenericKit { get; set; }

    public bool IsSignedAndOfIntegrity { get; set; }

    public string KitKeyword { get; set; }

    // The library entry the kit was loaded from.
    public ImplantConfig GenericLibraryEntrySource { get; set; }
}
