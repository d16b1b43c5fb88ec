// Stand-in for the CAD host's DentalGUIHelper.ImageAndTextButton: a button showing an image and a text.
namespace DentalGUIHelper
{
    public class ImageAndTextButton : System.Windows.Controls.Button
    {
    }
}
