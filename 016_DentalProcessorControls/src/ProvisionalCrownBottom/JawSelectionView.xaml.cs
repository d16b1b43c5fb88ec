using System.Windows.Controls;

namespace DentalProcessorControls.ProvisionalCrownBottom;

/// <summary>
/// Interaction logic for JawSelectionView.xaml
/// </summary>
public partial class JawSelectionView : UserControl
{
    /// <summary>
    /// InitializeComponent must run before the panel declared in the XAML is used.
    /// </summary>
    public JawSelectionView()
    {
        InitializeComponent();
    }
}
