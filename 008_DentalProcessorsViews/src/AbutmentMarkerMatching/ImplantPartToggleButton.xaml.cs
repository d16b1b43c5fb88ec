using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    /// <summary>
    /// A custom toggle button that combines the characteristics of an icon and an info button.
    /// </summary>
    public partial class ImplantPartToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// The icon to display in the center of the toggle button.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(ImplantPartToggleButton));

        /// <summary>
        /// The icon to display in the center of the toggle button.
        /// </summary>
        public ImageSource IconSource
        {
            get => (ImageSource)this.GetValue(IconSourceProperty);
            set => this.SetValue(IconSourceProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so it stays null until bound; the same holds for
        /// DisplayNameParts and SelectText.
        /// </summary>
        public static readonly DependencyProperty FullDisplayNameProperty =
            DependencyProperty.Register(nameof(FullDisplayName), typeof(string), typeof(ImplantPartToggleButton));

        public string FullDisplayName
        {
            get => (string)this.GetValue(FullDisplayNameProperty);
            set => this.SetValue(FullDisplayNameProperty, value);
        }

        // The subparts of the display name.
        public static readonly DependencyProperty DisplayNamePartsProperty =
            DependencyProperty.Register(nameof(DisplayNameParts), typeof(IEnumerable<string>), typeof(ImplantPartToggleButton));

        /// <summary>
        /// The subparts of the display name.
        /// </summary>
        public IEnumerable<string> DisplayNameParts
        {
            get => (IEnumerable<string>)this.GetValue(DisplayNamePartsProperty);
            set => this.SetValue(DisplayNamePartsProperty, value);
        }

        // The text to display on the button, e.g. "choose", "undefined".
        public static readonly DependencyProperty SelectTextProperty =
            DependencyProperty.Register(nameof(SelectText), typeof(string), typeof(ImplantPartToggleButton));

        /// <summary>
        /// The text to display on the button, e.g. "choose", "undefined".
        /// </summary>
        public string SelectText
        {
            get => (string)this.GetValue(SelectTextProperty);
            set => this.SetValue(SelectTextProperty, value);
        }

        public ImplantPartToggleButton()
        {
            // Checked state and click toggling come from ToggleButton; this class adds only
            // display properties.
            this.InitializeComponent();
        }
    }
}
