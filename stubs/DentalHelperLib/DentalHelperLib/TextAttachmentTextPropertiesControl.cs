// Stand-in for the CAD host's text properties panel of the text attachment configurator: the text box and its font settings.
using System.Windows;

namespace DentalHelperLib
{
    public class TextAttachmentTextPropertiesControl : System.Windows.Controls.UserControl
    {
        public System.Windows.Controls.TextBox AttachmentTextBox { get; } = new System.Windows.Controls.TextBox();

        // The settings of the attachment shown and those chosen in the panel.
        public FontFormatSettings AppliedFontFormatSettings { get; } = new FontFormatSettings();

        public FontFormatSettings PreviewFontFormatSettings { get; } = new FontFormatSettings();

        public event RoutedEventHandler FontChanged;

        public event RoutedEventHandler BoldChanged;

        public event RoutedEventHandler ItalicChanged;
    }
}
