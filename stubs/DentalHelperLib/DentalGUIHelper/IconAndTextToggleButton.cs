// Stand-in for the CAD host's DentalGUIHelper.IconAndTextToggleButton: a toggle button showing an icon beside its text (here the text alone).
namespace DentalGUIHelper
{
    public class IconAndTextToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        // The keyword of the icon shown (the host looks the image up by it).
        public string KeywordIcon { get; set; }
    }
}
