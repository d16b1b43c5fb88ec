// Stand-in for the CAD host's DentalGUIHelper.ContentAndTextButton: a button with an icon content and a text line.
namespace DentalGUIHelper
{
    public class ContentAndTextButton : System.Windows.Controls.Button
    {
        public string Text { get; set; }
    }
}
