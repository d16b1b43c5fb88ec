// Stand-in for the CAD host's DentalConfig.MultiMessageBox: shows a MultiMessageBoxWindow with one button per option and returns the index of the clicked one (-1 when closed); the "do it for all" box is not shown, so its result stays as given.
using System.Windows;

namespace DentalConfig
{
    public static class MultiMessageBox
    {
        public class AdditionalOptions
        {
            public object DetailsContent { get; set; }
            public string DetailsTextHeader { get; set; }
            public bool DetailsExpandedByDefault { get; set; }
            public bool? DoItForAllCheckBox { get; set; }
            public string DoItForAllCheckBoxDisplayStringOrNulForDefault { get; set; }
            public string DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip { get; set; }
            public bool? DoItForAllCheckBoxResult { get; set; }
        }

        public static int Show(string title, string description, string details, Window owner, List<MultiMessageBoxItemData> options, object icon, AdditionalOptions additionalOptions)
        {
            var window = new MultiMessageBoxWindow(title, description, options, MessageBoxImage.None) { Owner = owner };
            window.ShowDialog();
            if (additionalOptions != null)
                additionalOptions.DoItForAllCheckBoxResult = additionalOptions.DoItForAllCheckBox;
            return window.Result;
        }

        public static int Show(string title, string description, Window owner, List<string> buttons, MessageBoxImage image, AdditionalOptions additionalOptions)
        {
            return Show(title, description, null, owner, buttons.Select(b => new MultiMessageBoxItemData(b, null, null)).ToList(), image, additionalOptions);
        }
    }
}
