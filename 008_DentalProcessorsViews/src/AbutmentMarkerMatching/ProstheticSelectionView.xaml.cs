/*
 * Code-behind for this view; the constructor only loads its XAML.
 */
namespace DentalProcessors.Views.AbutmentMarkerMatching;

public partial class ProstheticSelectionView
{
	public ProstheticSelectionView() => InitializeComponent();
}
