// Stand-in for the CAD host's DentalGUIHelper.ImageAndTextRadioButton: a radio button showing an image and a text.
namespace DentalGUIHelper
{
    public class ImageAndTextRadioButton : System.Windows.Controls.RadioButton
    {
        // The keyword of the button's icon (held).
        public string KeywordIcon { get; set; }
    }
}
