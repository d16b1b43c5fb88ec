using System.Windows;
using System.Windows.Media;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class ConnectionSubSelectionView
    {
        // Brush to use for the background of the product selection tiles.
        public static readonly DependencyProperty TileBackgroundBrushProperty =
            DependencyProperty.Register(nameof(TileBackgroundBrush), typeof(Brush), typeof(ConnectionSubSelectionView));

        /// <summary>
        /// Brush to use for the background of the product selection tiles.
        /// </summary>
        public Brush TileBackgroundBrush
        {
            // No metadata is given, so both properties default to null. The host must set them for
            // the tiles to get a value.
            get => (Brush)GetValue(TileBackgroundBrushProperty);
            set => SetValue(TileBackgroundBrushProperty, value);
        }


        // Name of the icon to use for the connection selection tiles if no image source is available.
        public static readonly DependencyProperty ConnectionFallbackIconNameProperty =
            DependencyProperty.Register(nameof(ConnectionFallbackIconName), typeof(string), typeof(ConnectionSubSelectionView));

        // Name of the icon to use for the connection selection tiles if no image source is available.
        public string ConnectionFallbackIconName
        {
            get => (string)GetValue(ConnectionFallbackIconNameProperty);
            set => SetValue(ConnectionFallbackIconNameProperty, value);
        }

        public ConnectionSubSelectionView()
        {
            // innerGrid and the other named parts exist only after InitializeComponent.
            this.InitializeComponent();
        }
    }
}
