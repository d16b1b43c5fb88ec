// Stand-in for the CAD host's XAML icon markup extension (DentalConfig.IconExtension): the image of ConfigBase.Icon under its key.
using System.Windows.Markup;

namespace DentalConfig
{
    public class IconExtension : MarkupExtension
    {
        public string Style { get; set; }

        public string Image { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ConfigBase.Icon[Image];
        }
    }
}
