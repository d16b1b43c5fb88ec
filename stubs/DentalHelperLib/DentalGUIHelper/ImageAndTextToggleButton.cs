// Stand-in for the CAD host's DentalGUIHelper.ImageAndTextToggleButton, a toggle button with image and text.
namespace DentalGUIHelper
{
    public class ImageAndTextToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public string KeywordIcon { get; set; }
    }
}
