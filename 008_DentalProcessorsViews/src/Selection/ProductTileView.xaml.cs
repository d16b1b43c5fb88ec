/*
 * Code-behind for a product tile that only adds a bindable fallback icon name to its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessors.Views.Selection
{
    public partial class ProductTileView : UserControl
    {

        /// <summary>
        /// Registered without metadata, so it is null until set.
        /// </summary>
        public static readonly DependencyProperty FallbackIconNameProperty =
            DependencyProperty.Register(nameof(FallbackIconName), typeof(string), typeof(ProductTileView));

        public string FallbackIconName
        {
            get => (string)GetValue(FallbackIconNameProperty);
            set => SetValue(FallbackIconNameProperty, value);
        }

        public ProductTileView()
        {
            this.InitializeComponent();
        }
    }
}
