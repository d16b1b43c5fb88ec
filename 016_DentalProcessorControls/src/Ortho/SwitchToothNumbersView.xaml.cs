/*
 * Code-behind for the tooth number switch view that only loads its XAML components.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho
{
    public partial class SwitchToothNumbersView : UserControl
    {
        public SwitchToothNumbersView()
        {
            InitializeComponent();
        }
    }
}
