/*
 * Keeps two popups anchored to the PopupAnchor of the ImplantPartsSelectionForToothView inside the
 * selected list item. Anchors are refreshed once on first load, on each selection change and when
 * the list or an item changes height. Scrolling and height changes force both popups to recompute
 * their bridge placement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DentalConfig.TypeExtensions;
using DentalGUIHelper;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

namespace DentalProcessors.Views.AbutmentMarkerMatching;

public partial class ToothSelectionView : UserControl
{
	public ToothSelectionView()
	{
		InitializeComponent();
		Loaded += ToothSelectionView_Loaded;
		listBox.SelectionChanged += ListBox_SelectionChanged; // we need to update the bridge placement targets
	}

	private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		UpdatePlacementTargets();
	}

	private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		// Marking the wheel event handled while a selection is ongoing keeps the list from
		// scrolling away under it.
		e.Handled = DataContext.As<IToothSelectionViewModel>().AnySelectionOngoing;
	}

	private void ListBoxOrItem_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		if (!e.HeightChanged || listBox?.SelectedItem is null)
		{
			return;
		}

		ListBoxHelper.BringCurrentPreviousAndNextIntoView(listBox);
		UpdatePlacementTargets();
		ForcePopupBridgePlacementCalculations();
	}

	private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		ForcePopupBridgePlacementCalculations();
	}

	private void ForcePopupBridgePlacementCalculations()
	{
		prostheticPopUp.ForceBridgePlacementCalculation();
		connectionPopUp.ForceBridgePlacementCalculation();
	}

	private void ToothSelectionView_Loaded(object sender, RoutedEventArgs e) //only now everything is connected
	{
		// Unsubscribing makes the load-time anchoring run only once, even if the control is loaded
		// again.
		Loaded -= ToothSelectionView_Loaded;
		UpdatePlacementTargets();
	}

	private void UpdatePlacementTargets()
	{
		// Nothing changes when the selection has no generated container or the container holds no
		// parts view.
		if (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) is not ListBoxItem item
		|| UIHelper.FindChild<ImplantPartsSelectionForToothView>(item) is not { } view)
		{
			return;
		}

		// Reassigns only when the anchor differs, and the call waits until the dispatcher has run
		// it at Background priority.
		if (prostheticPopUp.PlacementTarget != view.PopupAnchor)
		{
			_ = prostheticPopUp.Dispatcher.Invoke(() => prostheticPopUp.PlacementTarget = view.PopupAnchor, DispatcherPriority.Background);
		}
		if (connectionPopUp.PlacementTarget != view.PopupAnchor)
		{
			_ = connectionPopUp.Dispatcher.Invoke(() => connectionPopUp.PlacementTarget = view.PopupAnchor, DispatcherPriority.Background);
		}
	}
}
