/*
 * Code-behind for a supplier tile that adds nothing beyond loading its markup.
 */
using System.Windows.Controls;

namespace DentalProcessors.Views.Selection
{
    public partial class SupplierTileView : UserControl
    {
        public SupplierTileView()
        {
            InitializeComponent();
        }
    }
}
