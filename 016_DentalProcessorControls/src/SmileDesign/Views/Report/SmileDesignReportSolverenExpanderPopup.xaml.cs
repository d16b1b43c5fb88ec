/*
 * A WPF control that shows one report type's content items as an expandable checklist with a
 * three-state report checkbox, keeping that checkbox, the items and ReportPageViewModel in step.
 * Configure stores the view model and report type that the handlers and the IsReportSelected
 * setter use. It also derives the all-selected and all-unselected flags from the items. Item,
 * select-all, exclude-all and option clicks update the bound PopupElement or Option, recompute
 * those flags and forward the result to the view model. While the control is expanded, a wheel
 * hook on the outer scroll viewer swallows wheel input except over the inner list, its header or
 * checkbox text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DentalConfig;
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.SmileDesign.Views.Report
{
	
	public partial class SmileDesignReportSolverenExpanderPopup : UserControl, INotifyPropertyChanged
	{
		private ReportPageViewModel _viewModel;
		private ReportPageViewModel.ReportType _reportType;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string _title;

		private string _contentTitle;

		private bool _isAllSelected;

		private bool _isAllUnselected;

		public bool IsAllSelected
		{
			get => _isAllSelected;
			set
			{
				if (_isAllSelected != value)
				{
					_isAllSelected = value;
					RaisePropertyChanged(nameof(IsAllSelected));
				}
			}
		}

		public bool IsAllUnselected
		{
			get => _isAllUnselected;
			set
			{
				if (_isAllUnselected != value)
				{
					_isAllUnselected = value;
					RaisePropertyChanged(nameof(IsAllUnselected));
				}
			}	
		}

		/// <summary>
		/// Three states: true when every item is checked, false when none is, null when only some
		/// are.
		/// </summary>
		private bool? _isReportSelected = false;
		public bool? IsReportSelected
		{
			get => _isReportSelected;
			set
			{
				if(_isReportSelected != value)
				{
					_isReportSelected = value;

					// Setting true from the no-items state runs select-all, whose own assignment
					// of true is a no-op because the field already holds true. Setting true while
					// only some items are checked drops back to null, so the box stays
					// indeterminate.
					if (_isReportSelected == true)
					{
						if(IsAllUnselected)
						{
							SelectAll_OnClick(null, null);
						}
						else if(!IsAllSelected)
							_isReportSelected = null;
					}

					RaisePropertyChanged(nameof(IsReportSelected));

					// The view model receives the assigned value, not any adjusted field value, on
					// every change, including the one made during Configure.
					_viewModel.UpdateReportTypeSelection(_reportType, value);
				}
			}
		}

		public string Title
		{
			get => _title;
			set
			{
				if (_title != value)
				{
					_title = value;
					RaisePropertyChanged(nameof(Title));
				}
			}
		}

		public string ContentTitle
		{
			get => _contentTitle;
			set
			{
				if (_contentTitle != value)
				{
					_contentTitle = value;
					RaisePropertyChanged(nameof(ContentTitle));
				}
			}
		}

		public SmileDesignReportSolverenExpanderPopup()
		{
			InitializeComponent();
		}

		public void Configure(ReportPageViewModel viewModel,
			ReportPageViewModel.ReportType reportType,
			string title,
			string contentTitle,
			ObservableCollection<PopupElement> items,
			bool? isReportSelected)
		{
			_viewModel = viewModel;
			_reportType = reportType;
			Title = title;
			ContentTitle = contentTitle;

			// SelectItemCheckBox_OnClick casts ItemsSource back to
			// ObservableCollection<PopupElement>, so the list must keep this collection as its
			// source.
			ContentList.ItemsSource = items;
			
			// An empty collection satisfies both All checks, and this first branch wins, so no
			// items counts as all selected.
			if (items.All(pe => pe.IsChecked))
			{
				IsAllSelected = true;
				IsAllUnselected = false;
			}
			else if (items.All(pe => !pe.IsChecked))
			{
				IsAllSelected = false;
				IsAllUnselected = true;
			}
			else
			{
				IsAllSelected = false;
				IsAllUnselected = false;
			}

			// When no item is checked, the report is forced off whatever isReportSelected was
			// passed.
			if (IsAllUnselected)
			{
				IsReportSelected = false;
			}
			else
			{
				IsReportSelected = isReportSelected;
			}
		}

		private void Expander_Click(object sender, RoutedEventArgs e)
		{
			// Expanding attaches the wheel hook and shows the scroll bar when needed; collapsing
			// detaches the hook and hides the bar.
			ContentScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
			ContentScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}

		private void ExpanderToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			ContentScrollViewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;
			ContentScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
		}

		private void SelectAllCheckBox_OnClick(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox checkBox)
			{
				_viewModel.UpdateReportTypeSelection(_reportType, checkBox.IsChecked);
			}
		}

		private void SelectItemCheckBox_OnClick(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox checkBox &&
			    checkBox.IsChecked != null &&
			    checkBox.DataContext is PopupElement popupElement)
			{
				// Any definite item toggle makes report generation available again.
				_viewModel.IsGenerateReportAvailable = true;

				var contentListItems = ContentList.ItemsSource as ObservableCollection<PopupElement>;
				// Both flags are recomputed from the whole collection, then mapped to the
				// three-state value. For example, 2 of 5 checked gives false and false, so the
				// result is null.
				IsAllSelected = contentListItems.All(pe => pe.IsChecked);
				IsAllUnselected = contentListItems.All(pe => !pe.IsChecked);

				if (!IsAllUnselected && !IsAllSelected)
				{
					IsReportSelected = null;
				}
				else if (IsAllSelected)
				{
					IsReportSelected = true;
				}
				else if (IsAllUnselected)
				{
					IsReportSelected = false;
				}
			}
		}

		private void OptionCheckBox_OnClick(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox checkBox &&
			    checkBox.IsChecked != null &&
			    checkBox.DataContext is Option option)
			{
				// Only definite checkbox states reach here, so Value cannot throw.
				option.IsSelected = checkBox.IsChecked.Value;
				UpdateOptionOnViewModel(option);
			}
		}

		private void UpdateOptionOnViewModel(Option option)
		{
			// Option names are compared with the view model's property names through nameof; an
			// unmatched name changes nothing.
			switch (option.OptionName)
			{
				case nameof(ReportPageViewModel.ShowImagesOnOverview):
					_viewModel.ShowImagesOnOverview = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowOcclusalColorMapPatientReport):
					_viewModel.ShowOcclusalColorMapPatientReport = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowOcclusalColorMapDoctorReport):
					_viewModel.ShowOcclusalColorMapDoctorReport = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowTMLStatisticsPatientVeneers):
					_viewModel.ShowTMLStatisticsPatientVeneers = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowTMLStatisticsPatientCrowns):
					_viewModel.ShowTMLStatisticsPatientCrowns = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowTMLStatisticsDoctorVeneers):
					_viewModel.ShowTMLStatisticsDoctorVeneers = option.IsSelected;
					break;

				case nameof(ReportPageViewModel.ShowTMLStatisticsDoctorCrowns):
					_viewModel.ShowTMLStatisticsDoctorCrowns = option.IsSelected;
					break;
			}
		}

		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel events raised by the inner list's scroll viewer pass through untouched so the
			// list can scroll.
			if (e.Source is FrameworkElement scrollViewer &&
			    scrollViewer == ContentListScrollViewer)
			{
				return;
			}

			// By default the event is marked handled, which stops the outer scroll viewer from
			// scrolling.
			e.Handled = true;

			var source = e.OriginalSource as FrameworkElement;
			if (source != null)
			{
				if (source.Name == "ContentListScrollViewer" || source.Name == "ContentList")
				{
					e.Handled = false;
					return;
				}
			}

			if (source != null)
			{
				// Looks for an enclosing StackPanel, with 20 passed as the last argument. Wheel
				// input over the checkbox text panel or the header is let through.
				var parentElement = source.GetParentOfType(new List<Type>()
					{
						typeof(StackPanel)
					},
					20);

				if (parentElement is not null)
				{
					if (parentElement.Name == "checkBoxTextBlockStackPanel" || parentElement.Name == "Header")
					{
						e.Handled = false;
						return;
					}
				}
			}

			e.Handled = true;
		}

		private void SelectAll_OnClick(object sender, RoutedEventArgs e)
		{
			// Each item is cast to PopupElement, and only unchecked ones are changed.
			foreach (PopupElement popupElement in ContentList.ItemsSource)
			{
				if (popupElement.IsChecked is false)
				{
					popupElement.IsChecked = true;
				}
			}

			IsAllSelected = true;
			IsAllUnselected = false;
			IsReportSelected = true;

			// The view model learns of the bulk change, and Refresh redraws the items whose
			// IsChecked was set directly.
			_viewModel.ContentListItemsAllIsCheckedChanged(_reportType, true);
			ContentList.Items.Refresh();
		}

		private void ExcludeAll_OnClick(object sender, RoutedEventArgs e)
		{
			foreach (PopupElement popupElement in ContentList.ItemsSource)
			{
				if (popupElement.IsChecked is true)
				{
					popupElement.IsChecked = false;
				}
			}

			IsAllSelected = false;
			IsAllUnselected = true;
			// Excluding everything turns the report off, which the IsReportSelected setter also
			// forwards to the view model.
			IsReportSelected = false;

			_viewModel.ContentListItemsAllIsCheckedChanged(_reportType, false);
			ContentList.Items.Refresh();
		}
	}
}
