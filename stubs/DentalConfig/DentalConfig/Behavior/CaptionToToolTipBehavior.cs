// Stand-in for the CAD host's DentalConfig.Behavior.CaptionToToolTipBehavior: the translation keys of an element's tool tip.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "DentalConfig.Behavior")]

namespace DentalConfig.Behavior
{
    public class CaptionToToolTipBehavior
    {
        public string TextKeyPath { get; set; }

        public string DefaultKey { get; set; }
    }
}
