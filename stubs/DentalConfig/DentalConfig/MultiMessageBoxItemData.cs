// Stand-in for the CAD host's option of a multi-choice message box (DentalConfig.MultiMessageBoxItemData).
using System.Windows.Media;

namespace DentalConfig
{
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string text, string description, ImageSource icon)
        {
            Text = text;
            Description = description;
            Icon = icon;
        }

        public string Text { get; set; }

        public string Description { get; set; }

        public ImageSource Icon { get; set; }
    }
}
