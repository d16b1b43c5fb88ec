// Stand-in for the CAD host's DentalGUIHelper.ImageAndTextButton: a button showing an image and a text.
namespace DentalGUIHelper
{
    public class ImageAndTextButton : System.Windows.Controls.Button
    {
        public string Text { get => Content as string; set => Content = value; }

        public bool ShowText { get; set; } = true;

        public string KeywordIcon { get; set; }

        // The size of the image shown beside the text.
        public double ContentWidth { get; set; }

        public double ContentHeight { get; set; }
    }
}
