// Stand-in for the CAD host's option of a multi-choice message box (DentalConfig.MultiMessageBoxItemData).
using System.Windows.Media;

namespace DentalConfig
{
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string caption, string description, ImageSource icon = null)
        {
            Text = caption;
            Description = description;
            Icon = icon;
        }

        public MultiMessageBoxItemData(string text, string description, ImageSource icon, bool isDefault)
            : this(text, description, icon)
        {
            IsDefault = isDefault;
        }

        // An option with a tool tip (its description) and an icon.
        public MultiMessageBoxItemData(string caption, string tooltip, System.Windows.Media.Imaging.BitmapSource imageSource)
            : this(caption, tooltip, (ImageSource)imageSource)
        {
        }

        public static MultiMessageBoxItemData FromKeyword(string keyword) => new(keyword, null, null);

        public string Text { get; set; }

        public string Description { get; set; }

        public ImageSource Icon { get; set; }

        // The option that is preselected.
        public bool IsDefault { get; set; }

        // The option that answers as cancel.
        public bool IsCancel { get; set; }
    }
}
