// Stand-in for the CAD host's DentalData.ILibraryGeneralData (common data of a sleeve or kit library entry).
using System.Windows.Media.Imaging;

namespace DentalData;

public interface ILibraryGeneralData
{
    string Supplier { get; }

    BitmapSource SupplierIconSource { get; }
}
