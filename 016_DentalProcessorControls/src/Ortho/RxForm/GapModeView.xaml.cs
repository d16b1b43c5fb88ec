/*
 * Code-behind for a control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.RxForm
{
    public partial class GapModeView : UserControl
    {
        public GapModeView()
        {
            InitializeComponent();
        }
    }
}
