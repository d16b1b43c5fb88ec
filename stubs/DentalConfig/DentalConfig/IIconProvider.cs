// Stand-in for the CAD host's DentalConfig.IIconProvider (the source of program images by key).
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public interface IIconProvider
    {
        BitmapSource this[string key] { get; }
    }
}
