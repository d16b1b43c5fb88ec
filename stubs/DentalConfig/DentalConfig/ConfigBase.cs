// Stand-in for the CAD host's DentalConfig.ConfigBase: the program's icons and translations.
using System.Windows.Media.Imaging;
using DentalConfig.Services.UI;

namespace DentalConfig;

public class ConfigBase
{
    public static Dictionary<string, BitmapSource> Icon { get; } = new();
    public static ITranslationProvider Translation { get; set; }
}
