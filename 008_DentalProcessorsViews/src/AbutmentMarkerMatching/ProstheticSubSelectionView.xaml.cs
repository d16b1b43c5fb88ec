/*
 * Routes the mouse wheel over either list box to whichever of two scroll viewers can still scroll.
 * After a selection change and layout, it measures the selected row and hands that height to the
 * sticky-scroll adorner. User scrolling is published as a normalized vertical position through a
 * bindable dependency property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DentalGUIHelper;

namespace DentalProcessors.Views.AbutmentMarkerMatching;

public partial class ProstheticSubSelectionView
{
	public static readonly DependencyProperty TypeSubtypeNormalizedScrollPositionProperty =
	DependencyProperty.Register(nameof(TypeSubtypeNormalizedScrollPosition), typeof(Point), typeof(ProstheticSubSelectionView), new FrameworkPropertyMetadata(default(Point)));

	public Point TypeSubtypeNormalizedScrollPosition
	{
		get => (Point)GetValue(TypeSubtypeNormalizedScrollPositionProperty);
		set => SetValue(TypeSubtypeNormalizedScrollPositionProperty, value);
	}

	public ProstheticSubSelectionView() => InitializeComponent();

	private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		if (sender is not ListBox)
		{
			return;
		}
		// The original event is swallowed so the list box does not scroll itself; a copy is raised
		// on the chosen scroll viewer instead.
		e.Handled = true;
		MouseWheelEventArgs wheelArgs = new(e.MouseDevice, e.Timestamp, e.Delta)
		{
			RoutedEvent = MouseWheelEvent,
			Source = e.Source
		};
		if (TypeListBoxScrollViewer.ComputedVerticalScrollBarVisibility is Visibility.Visible)
		{
			TypeListBoxScrollViewer.RaiseEvent(wheelArgs);
		}
		else
		{
			SubTypeListBoxScrollViewer.RaiseEvent(wheelArgs);
		}
	}

	private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (sender is not ListBox listBox)
		{
			return;
		}
		// Measuring is deferred to ContextIdle so the new selection has been laid out before its
		// container is looked up.
		listBox.Dispatcher.BeginInvoke(() => UpdateSelectedItemHeight(listBox), DispatcherPriority.ContextIdle);
	}

	private static void UpdateSelectedItemHeight(ListBox listBox, bool isRetry = false)
	{
		if (listBox.SelectedItem is null)
		{
			return;
		}
		listBox.ScrollIntoView(listBox.SelectedItem);
		// If the container is not generated yet or has zero height, one retry is queued at Loaded
		// priority; a second failure is dropped.
		if (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) is FrameworkElement element && element.ActualHeight > 0)
		{
			StickyScrollListBoxAdorner.SetLayoutHeight(listBox, element.ActualHeight);
		}
		else if (!isRetry)
		{
			listBox.Dispatcher.BeginInvoke(() => UpdateSelectedItemHeight(listBox, true), DispatcherPriority.Loaded);
		}
	}

	private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		// Skips viewers with nothing to scroll, which also avoids dividing by zero, and changes
		// caused by the content extent resizing rather than by scrolling.
		if (sender is not ScrollViewer { ScrollableHeight: > 0 } viewer || Math.Abs(e.ExtentHeightChange) > 0)
		{
			return;
		}
		// For example, an offset of 50 with a scrollable height of 200 gives Y = 0.25.
		TypeSubtypeNormalizedScrollPosition = new Point(0, viewer.VerticalOffset / viewer.ScrollableHeight);
	}
}
