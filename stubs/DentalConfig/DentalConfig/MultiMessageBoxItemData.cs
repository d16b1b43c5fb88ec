// Stand-in for the CAD host's answer entry of the multi-answer message box (DentalConfig.MultiMessageBoxItemData).
using System.Windows.Media;

namespace DentalConfig
{
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string title, string text, ImageSource icon)
        {
            Title = title;
            Text = text;
            Icon = icon;
        }

        public string Title { get; }
        public string Text { get; }
        public ImageSource Icon { get; }
    }
}
