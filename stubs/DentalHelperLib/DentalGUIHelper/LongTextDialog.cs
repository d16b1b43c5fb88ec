// Stand-in for the CAD host's long-text viewer (DentalGUIHelper.LongTextDialog): a read-only scrolling text box.
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class LongTextDialog : System.Windows.Controls.UserControl
    {
        public LongTextDialog(string text)
        {
            Content = new System.Windows.Controls.TextBox { Text = text, IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
