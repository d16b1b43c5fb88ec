/*
 * Lays out toolbar buttons in a grid whose column 0 holds row headers and whose row 0 holds column
 * headers. Each named column gets a header, one StackPanel per named row and one UniformGrid
 * spanning all data rows for buttons without a row. AddButton creates columns and rows on demand
 * and wraps each button in an ImageAndTextButton placed in the matching panel. Visibility changes
 * flow back through IsVisibleChanged to recount each panel's visible children, toggle headers and
 * refresh HasVisibleItems and VisibleRowCount. The panel lists are indexed by grid position minus
 * one, so Clear and the Add methods must keep them in step with the grid definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DentalConfig;
using DentalConfig.Converters;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using Binding = System.Windows.Data.Binding;
using Color = System.Drawing.Color;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalProcessorControls.Ortho;

public partial class ToothReductionPlanToolbarControl : UserControl
{
	/// <summary>
	/// These values are compared with the processor's restorative type (Veneer, Crown) and group
	/// row (Initial, AlignmentPlan) when filtering visibility and ordering veneer buttons.
	/// </summary>
	private const string TreatmentPlanVeneerRelated = "Veneer";
	private const string TreatmentPlanCrownRelated = "Crown";
	private const string TreatmentPlanInitial = "Initial";
	private const string TreatmentPlanAlignmentPlan = "AlignmentPlan";

	/// <summary>
	/// Used as the SharedSizeGroup of the header row, so grids in the same shared size scope can
	/// align that row's height.
	/// </summary>
	public string HeaderGroup => "headerGroup";

	/// <summary>
	/// Read-only to callers: only this class can write it, through the key. It is true while at
	/// least one button is visible, and UpdateHasVisibleItems keeps it current.
	/// </summary>
	private static DependencyPropertyKey HasVisibleItemsPropertyKey = DependencyProperty.RegisterReadOnly(nameof(HasVisibleItems), typeof(bool), typeof(ToothReductionPlanToolbarControl), new PropertyMetadata());
	public static DependencyProperty HasVisibleItemsProperty = HasVisibleItemsPropertyKey.DependencyProperty;

	public bool HasVisibleItems
	{
		get => (bool)GetValue(HasVisibleItemsProperty);
		private set => SetValue(HasVisibleItemsPropertyKey, value);
	}

	/// <summary>
	/// Number of visible row headers, never below 1. It is one input of each row-independent
	/// UniformGrid's Rows binding.
	/// </summary>
	private static DependencyPropertyKey VisibleRowCountPropertyKey = DependencyProperty.RegisterReadOnly(nameof(VisibleRowCount), typeof(int), typeof(ToothReductionPlanToolbarControl), new PropertyMetadata());
	public static DependencyProperty VisibleRowCountProperty = VisibleRowCountPropertyKey.DependencyProperty;

	public int VisibleRowCount
	{
		get => (int)GetValue(VisibleRowCountProperty);
		private set => SetValue(VisibleRowCountPropertyKey, value);
	}

	/// <summary>
	/// Set on a generated button only when an icon colour can be computed for it. This class only
	/// writes it.
	/// </summary>
	public static DependencyProperty ButtonForegroundProxyProperty = DependencyProperty.RegisterAttached("ButtonForegroundProxy", typeof(Brush), typeof(ToothReductionPlanToolbarControl), new PropertyMetadata());

	public static Brush GetButtonForegroundProxy(DependencyObject obj)
	{
		return (Brush)obj.GetValue(ButtonForegroundProxyProperty);
	}

	public static void SetButtonForegroundProxy(DependencyObject obj, Brush value)
	{
		obj.SetValue(ButtonForegroundProxyProperty, value);
	}

	private Brush ButtonForegroundProxy
	{
		get => GetButtonForegroundProxy(this);
		set => SetButtonForegroundProxy(this, value);
	}

	/// <summary>
	/// Attached to each cell panel and written by UpdateVisibleChildrenCountAndGetIfAnyAreVisible.
	/// Each row-independent UniformGrid binds its own value into its Rows.
	/// </summary>
	private static DependencyProperty VisibleChildrenCountProperty = DependencyProperty.RegisterAttached("VisibleChildrenCount", typeof(int), typeof(ToothReductionPlanToolbarControl), new PropertyMetadata());

	private static int GetVisibleChildrenCount(DependencyObject obj)
	{
		return (int)obj.GetValue(VisibleChildrenCountProperty);
	}

	private static void SetVisibleChildrenCount(DependencyObject obj, int value)
	{
		obj.SetValue(VisibleChildrenCountProperty, value);
	}

	private int VisibleChildrenCount
	{
		get => GetVisibleChildrenCount(this);
		set => SetVisibleChildrenCount(this, value);
	}

	/// <summary>
	/// Outer index is grid column minus one and inner index is grid row minus one. Every column
	/// list holds one panel per data row, because AddNewRow extends all columns and AddNewColumn
	/// fills all existing rows.
	/// </summary>
	private List<List<Panel>> _contentCellPanels = new List<List<Panel>>();
	/// <summary>
	/// One UniformGrid per column, at the same index as the column's list in _contentCellPanels.
	/// </summary>
	private List<Panel> _rowIndependentContentCellPanels = new List<Panel>();
	/// <summary>
	/// Indexed by grid column minus one.
	/// </summary>
	private List<UIElement> _columnHeaders = new List<UIElement>();
	/// <summary>
	/// Indexed by grid row minus one.
	/// </summary>
	private List<UIElement> _rowHeaders = new List<UIElement>();
	private Color _backgroundDrawingColor;

	public ToothReductionPlanToolbarControl()
	{
		// The cast requires the shared renderer to be a ToolStripProfessionalRenderer. The colour
		// is kept so that icon colours can be computed against this background.
		_backgroundDrawingColor = ((System.Windows.Forms.ToolStripProfessionalRenderer)SolverenToolStripRenderer.Instance).ColorTable.ToolStripDropDownBackground;
		Background = _backgroundDrawingColor.ToBrush();

		InitializeComponent();

		// Builds the header row and column and the default columns before any button is added.
		Clear();
	}

	/// <summary>
	/// Resets the grid and every index list together, then recreates the header column and row. The
	/// configured default columns then take the first data columns, starting at grid column 1, in
	/// configuration order.
	/// </summary>
	public void Clear()
	{
		rootGrid.Children.Clear();
		rootGrid.ColumnDefinitions.Clear();
		rootGrid.RowDefinitions.Clear();
		_contentCellPanels.Clear();
		_rowIndependentContentCellPanels.Clear();
		_columnHeaders.Clear();
		_rowHeaders.Clear();
		HasVisibleItems = false;

		rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, SharedSizeGroup = HeaderGroup });

		SetupDefaultColumns();
	}

	public bool Contains(ExpertToolbarButton button)
	{
		return rootGrid.Children.Contains(button);
	}

	public void AddButton(ExpertToolbarButton button)
	{
		if (button == null) return;

		// Columns are matched by ColumnDefinition.Name. A new column starts with the header
		// visibility of the button that caused it.
		if (!rootGrid.ColumnDefinitions.Any(column => column.Name == button.ToothReductionPlanGroupColumn))
		{
			AddNewColumn(button.ToothReductionPlanGroupColumn, button.Visibility);
		}

		// A button with a null or empty row name creates no row and lands in the row-independent
		// panel.
		if (!string.IsNullOrEmpty(button.ToothReductionPlanGroupRow) && 
			!rootGrid.RowDefinitions.Any(row => row.Name == button.ToothReductionPlanGroupRow))
		{
			AddNewRow(button.ToothReductionPlanGroupRow, button.Visibility);
		}

		// Subtracting one skips the header column, so the first data column at grid index 1 maps
		// to list index 0. For rows, an empty row name matches the unnamed header row (index 0),
		// which gives -1. A null row name matches nothing, IndexOf returns -1, and this gives -2.
		// Both values are below zero.
		int columnIndex = rootGrid.ColumnDefinitions.IndexOf(rootGrid.ColumnDefinitions.FirstOrDefault(column => column.Name == button.ToothReductionPlanGroupColumn)) - 1;
		int rowIndex = rootGrid.RowDefinitions.IndexOf(rootGrid.RowDefinitions.FirstOrDefault(row => row.Name == button.ToothReductionPlanGroupRow)) - 1;

		UIElement buttonControl = GetNewToothReductionPlanButton(button);

		if (rowIndex < 0)
		{
			_rowIndependentContentCellPanels[columnIndex].Children.Add(buttonControl);
		}
		else
		{
			// Veneer buttons go to the front of their cell, so they stack above the other buttons
			// in that cell.
			if (button.Processor?.ToothReductionPlanRestorativeType == TreatmentPlanVeneerRelated)
			{
				_contentCellPanels[columnIndex][rowIndex].Children.Insert(0, buttonControl);
			}
			else
			{
				_contentCellPanels[columnIndex][rowIndex].Children.Add(buttonControl);
			}
		}

		// Passing true for "newly added" lets an already visible toolbar skip any rescan.
		UpdateHasVisibleItems(button.Visibility == Visibility.Visible, true);
		UpdateVisibleRowCount();
	}

	/// <summary>
	/// Covers only the row-bound cell panels, not the row-independent ones. An exclamation or
	/// question mark result turns the adorner on with margin 2, and continue skips the clearing
	/// step. Any other result clears all three values, which returns them to their defaults.
	/// </summary>
	public void UpdateStatusIndicators()
	{
		foreach (var columnPanels in _contentCellPanels)
		{
			foreach (var panel in columnPanels)
			{
				foreach (FrameworkElement button in panel.Children)
				{
					if (button.Tag is ExpertToolbarButton toothReductionPlanButton)
					{
						switch (toothReductionPlanButton.Processor.GetStatusIndicatorSymbolForTeeth(toothReductionPlanButton.Jaw.SelectedTeeth))
						{
							case IProcessor.StatusIndicator.ExclamationMark:
							{
								StatusIndicatorAdorner.SetActive(button, true);
								StatusIndicatorAdorner.SetContentType(button, StatusIndicatorAdorner.ContentType.ExclamationMark);
								StatusIndicatorAdorner.SetIconMargin(button, 2);

								continue;
							}
							case IProcessor.StatusIndicator.QuestionMark:
							{
								StatusIndicatorAdorner.SetActive(button, true);
								StatusIndicatorAdorner.SetContentType(button, StatusIndicatorAdorner.ContentType.QuestionMark);
								StatusIndicatorAdorner.SetIconMargin(button, 2);

								continue;
							}
						}

						button.ClearValue(StatusIndicatorAdorner.ActiveProperty);
						button.ClearValue(StatusIndicatorAdorner.ContentTypeProperty);
						button.ClearValue(StatusIndicatorAdorner.IconMarginProperty);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each helper call reports only its own panels' result to UpdateHasVisibleItems. That method
	/// rescans everything only when the toolbar state might flip.
	/// </summary>
	public void SetButtonVisibilityFromTreatmentPlanOptions(TreatmentPlanOptions treatmentPlanOptions)
	{
		foreach (var columnPanels in _contentCellPanels)
		{
			SetButtonVisibilityInPanelsFromTreatmentPlanOptions(columnPanels, treatmentPlanOptions);
		}

		SetButtonVisibilityInPanelsFromTreatmentPlanOptions(_rowIndependentContentCellPanels, treatmentPlanOptions);
	}

	private void SetButtonVisibilityInPanelsFromTreatmentPlanOptions(List<Panel> panels, TreatmentPlanOptions treatmentPlanOptions)
	{
		if (panels == null || !panels.Any() || treatmentPlanOptions == null) return;

		bool anyVisibleButtonFound = false;

		foreach (var panel in panels)
		{
			foreach (FrameworkElement button in panel.Children)
			{
				if (button.Tag is ExpertToolbarButton toothReductionPlanButton)
				{
					// A button is shown only when both its restorative type and its processor's
					// group row pass. For example, a Crown button in row Initial needs both
					// IncludeCrown and IncludeInitialSituation. Unset options count as false.
					// Buttons without a type also need IsEnabled, which mirrors the source
					// button's Visibility.
					bool noRestorationType = string.IsNullOrEmpty(toothReductionPlanButton.Processor?.ToothReductionPlanRestorativeType) && button.IsEnabled;
					bool veneerRelated = toothReductionPlanButton.Processor?.ToothReductionPlanRestorativeType == TreatmentPlanVeneerRelated && treatmentPlanOptions.InteractiveSessionIncludeVeneer.GetValueOrDefault();
					bool crownRelated = toothReductionPlanButton.Processor?.ToothReductionPlanRestorativeType == TreatmentPlanCrownRelated && treatmentPlanOptions.InteractiveSessionIncludeCrown.GetValueOrDefault();
					bool noRow = string.IsNullOrEmpty(toothReductionPlanButton.Processor?.ToothReductionPlanGroupRow);
					bool alignmentPlan = toothReductionPlanButton.Processor?.ToothReductionPlanGroupRow == TreatmentPlanAlignmentPlan && treatmentPlanOptions.InteractiveSessionIncludeOrthoPlans.GetValueOrDefault();
					bool initial = toothReductionPlanButton.Processor?.ToothReductionPlanGroupRow == TreatmentPlanInitial && treatmentPlanOptions.InteractiveSessionIncludeInitialSituation.GetValueOrDefault();

					if ((noRestorationType ||
						 veneerRelated ||
						 crownRelated) &&
						(noRow ||
						 alignmentPlan ||
						 initial))
					{
						button.Visibility = Visibility.Visible;
						anyVisibleButtonFound = true;
					}
					else
					{
						button.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		UpdateHasVisibleItems(anyVisibleButtonFound, false);
	}

	/// <summary>
	/// A null setting leaves the grid with only the header column.
	/// </summary>
	private void SetupDefaultColumns()
	{
		var defaultColumns = ApplicationSettings.ToothReductionPlanToolbarDefaultColumns;

		if (defaultColumns == null) return;

		foreach (var columnName in defaultColumns)
		{
			AddNewColumn(columnName, Visibility.Collapsed);
		}
	}

	/// <summary>
	/// The header text comes from the key "ToothReductionPlan.&lt;name&gt;.ColumnHeader".
	/// </summary>
	private void AddNewColumn(string columnName, Visibility initialVisibility)
	{
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Name = columnName, Width = GridLength.Auto });

		var columnHeader = new TextBlock()
		{
			Style = TryFindResource("ColumnHeaderTextBlock") as Style,
			Text = ConfigBase.Translation["ToothReductionPlan." + columnName + ".ColumnHeader"],
			Visibility = initialVisibility
		};
		Grid.SetColumn(columnHeader, rootGrid.ColumnDefinitions.Count - 1);

		_columnHeaders.Add(columnHeader);
		rootGrid.Children.Add(columnHeader);

		_contentCellPanels.Add(new List<Panel>());

		// first ignore the column headers
		for (int i = 1; i < rootGrid.RowDefinitions.Count; i++)
		{
			// With the header row plus rows Initial and AlignmentPlan, the row count is 3, so this
			// creates panels for grid rows 1 and 2.
			var cellPanel = GetNewCellPanel(rootGrid.ColumnDefinitions.Count - 1, i);
			_contentCellPanels.Last().Add(cellPanel);
		}

		// then do the row independent panel ("row * : span" in grid view)
		{
			var cellPanel = GetNewRowIndependentPanel(rootGrid.ColumnDefinitions.Count - 1);
			_rowIndependentContentCellPanels.Add(cellPanel);
		}

		// A new column changes no row header, but the count is refreshed anyway.
		UpdateVisibleRowCount();
	}

	/// <summary>
	/// The row header shows the raw row name through RowHeaderTemplate.
	/// </summary>
	private void AddNewRow(string rowName, Visibility initialVisibility)
	{
		rootGrid.RowDefinitions.Add(new RowDefinition { Name = rowName, Height = GridLength.Auto });

		var rowHeader = new ContentPresenter()
		{
			ContentTemplate = TryFindResource("RowHeaderTemplate") as DataTemplate,
			Content = rowName,
			Visibility = initialVisibility
		};
		Grid.SetRow(rowHeader, rootGrid.RowDefinitions.Count - 1);

		_rowHeaders.Add(rowHeader);
		rootGrid.Children.Add(rowHeader);

		// ignore row independent columns
		for (int i = 1; i < rootGrid.ColumnDefinitions.Count; i++)
		{
			// ignore the column headers
			var cellPanel = GetNewCellPanel(i, rootGrid.RowDefinitions.Count - 1);
			// i - 1 maps grid column i to its list, which keeps the per-column row index aligned
			// with grid row minus one.
			_contentCellPanels[i - 1].Add(cellPanel);
		}

		UpdateVisibleRowCount();
	}

	private Panel GetNewCellPanel(int column, int row)
	{
		Panel cellPanel = new StackPanel
		{
			Style = TryFindResource("CellStackPanel") as Style
		};

		Grid.SetRow(cellPanel, row);
		Grid.SetColumn(cellPanel, column);

		// The panel is added to the grid here. Callers only record it in their lists.
		rootGrid.Children.Add(cellPanel);

		return cellPanel;
	}

	/// <summary>
	/// Rows is computed by MinMultiConverter from the control's VisibleRowCount and this panel's
	/// own VisibleChildrenCount.
	/// </summary>
	private Panel GetNewRowIndependentPanel(int column)
	{
		Panel cellPanel = new UniformGrid
		{
			Style = TryFindResource("RowIndependentUniformGrid") as Style
		};

		MultiBinding multiBinding = new MultiBinding()
		{
			Converter = new MinMultiConverter()
		};
		multiBinding.Bindings.Add(new Binding()
		{
			Source = this,
			Path = new PropertyPath(VisibleRowCountProperty)
		});
		multiBinding.Bindings.Add(new Binding()
		{
			RelativeSource = RelativeSource.Self,
			Path = new PropertyPath(VisibleChildrenCountProperty)
		});

		cellPanel.SetBinding(UniformGrid.RowsProperty, multiBinding);

		Grid.SetRow(cellPanel, 1);
		// Starting at row 1 with the largest span lets the panel cover every data row, including
		// rows added later. WPF clamps the span to the rows that exist. The panel overlaps that
		// column's StackPanels.
		Grid.SetRowSpan(cellPanel, Int32.MaxValue);

		Grid.SetColumn(cellPanel, column);

		rootGrid.Children.Add(cellPanel);

		return cellPanel;
	}

	private UIElement GetNewToothReductionPlanButton(ExpertToolbarButton button)
	{
		if (button == null) return null;

		object toolTip = null;

		var keywordTextBlock = new TextBlock()
		{
			Text = DentalConfig.ConfigBase.Translation[button.KeywordText]
		};

		// Check if the tooltip is a string to make sure we create the tooltip ourselves.
		if (!string.IsNullOrEmpty(button.ToolTip as string))
		{
			keywordTextBlock.FontFamily = TryFindResource("BoldFontFamily") as FontFamily;

			toolTip = new StackPanel
			{
				Children =
				{
					keywordTextBlock,
					new ContentPresenter()
					{
						Content = button.ToolTip
					}
				}
			};
		}
		else
		{
			toolTip = keywordTextBlock;
		}

		var buttonControl = new ImageAndTextButton()
		{
			KeywordIcon = button.KeywordIcon,
			ToolTip = toolTip,
			Style = TryFindResource("ProcessorButton") as Style,
			Tag = button
		};

		// The foreground proxy is set only when frame colours are configured and GetIconColor
		// returns a value.
		if (ApplicationSettings.MenuIconFrameColorCount > 0)
		{
			Color? iconColor = ColorParams.GetIconColor(button.KeywordIconWithoutDimension, ApplicationSettings.MenuIconFrameColorCount, ApplicationSettings.MenuColorsDarkThemeTargetContrast, backgroundDrawingColor: _backgroundDrawingColor);

			if (iconColor.HasValue)
			{
				SetButtonForegroundProxy(buttonControl, iconColor.Value.ToBrush());
			}
		}

		// IsEnabled follows the source button's Visibility. An enabled change re-runs the
		// treatment-plan filter, because that filter's no-type rule reads IsEnabled.
		buttonControl.IsEnabledChanged += ToothReductionPlanButton_IsEnabledChanged;
		buttonControl.SetBinding(IsEnabledProperty, new Binding
		{
			Source = button,
			Path = new PropertyPath(VisibilityProperty),
			Converter = new VisibilityToBoolConverter()
		});
		buttonControl.IsVisibleChanged += ToothReductionPlanButton_IsVisibleChanged;
		// The source button is captured, so a click is forwarded to it.
		buttonControl.Click += (s, e) =>
		{
			button.OnClick();
		};

		return buttonControl;
	}

	/// <summary>
	/// Keeps headers and counts in sync with the Visibility property of the button whose IsVisible
	/// changed.
	/// </summary>
	private void ToothReductionPlanButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		var element = sender as FrameworkElement;

		if (element?.Parent is not Panel parent) return;

		// For example, a parent at grid column 2 gives columnIndex 1.
		int columnIndex = Grid.GetColumn(parent) - 1; // ignore the button index column
		if (columnIndex >= 0)
		{
			bool columnHasAnyVisibleItems = false;

			// If the row-independent panel has a visible button, the column's row panels are not
			// recounted here.
			if (UpdateVisibleChildrenCountAndGetIfAnyAreVisible(_rowIndependentContentCellPanels[columnIndex]))
			{
				columnHasAnyVisibleItems = true;
			}
			else
			{
				foreach (var panel in _contentCellPanels[columnIndex])
				{
					if (UpdateVisibleChildrenCountAndGetIfAnyAreVisible(panel))
					{
						columnHasAnyVisibleItems = true;
						break;
					}
				}
			}

			_columnHeaders[columnIndex].Visibility = columnHasAnyVisibleItems ? Visibility.Visible : Visibility.Collapsed;
		}

		// A button in a row-independent panel reads grid row 1, so it is skipped here.
		int rowIndex = Grid.GetRow(parent) - 1; // ignore the column header row
		if (rowIndex >= 0 && !_rowIndependentContentCellPanels.Contains(parent))
		{
			bool rowHasAnyVisibleItems = false;

			foreach (var columnPanels in _contentCellPanels)
			{
				// A row-span check keeps this test to ordinary row cells. Every column list has a
				// panel at rowIndex, by the list invariant.
				if (Grid.GetRowSpan(columnPanels[rowIndex]) <= 1 &&
				    this.UpdateVisibleChildrenCountAndGetIfAnyAreVisible(columnPanels[rowIndex]))
				{
					rowHasAnyVisibleItems = true;
					break;
				}
			}

			_rowHeaders[rowIndex].Visibility = rowHasAnyVisibleItems ? Visibility.Visible : Visibility.Collapsed;
		}

		// Uses the sender's own Visibility, so UpdateHasVisibleItems may only need its fast paths.
		UpdateHasVisibleItems(((FrameworkElement)sender).Visibility == Visibility.Visible, false);
		UpdateVisibleRowCount();
	}

	private void ToothReductionPlanButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is not FrameworkElement element ||
		    element.Tag is not ExpertToolbarButton button)
		{
			return;
		}

		// A missing jaw yields null options, and the helper then changes nothing.
		SetButtonVisibilityFromTreatmentPlanOptions(button.Jaw?.TreatmentPlanOptions);
	}

	private bool UpdateVisibleChildrenCountAndGetIfAnyAreVisible(Panel panel)
	{
		// Only Visible children count. Hidden and Collapsed children do not.
		int visibleChildrenCount = panel.Children.OfType<UIElement>().Count(child => child.Visibility == Visibility.Visible);

		// Storing the count on the panel updates any Rows binding that reads it.
		SetVisibleChildrenCount(panel, visibleChildrenCount);

		return visibleChildrenCount > 0;
	}

	/// <summary>
	/// Rescans only when the state could flip. For example, when HasVisibleItems is true and a
	/// button turns invisible, the scan decides whether anything is still shown.
	/// </summary>
	private void UpdateHasVisibleItems(bool triggeringButtonIsVisible, bool triggeringButtonWasNewlyAdded)
	{
		// don't update anything if the control is already visible and the button was added
		if ((HasVisibleItems && triggeringButtonWasNewlyAdded)) return;
		// don't update anything if the control is and stays visible...
		if ((HasVisibleItems && triggeringButtonIsVisible) ||
		    // ... or if it is and stays invisible
		    (!HasVisibleItems && !triggeringButtonIsVisible))
		{
			return;
		}

		// we don't need to check anything else if the control is invisible and the new button is visible
		if (!HasVisibleItems && triggeringButtonWasNewlyAdded && triggeringButtonIsVisible)
		{
			HasVisibleItems = true;

			return;
		}

		// The scan also refreshes VisibleChildrenCount on every panel it visits. All
		// row-independent panels are visited.
		bool allButtonsInvisible = true;

		// The break ends only the inner loop, so later columns are still scanned and recounted.
		// Row-independent panels are scanned afterwards.
		for (int i = 0; i < _contentCellPanels.Count; i++)
		{
			foreach (var panel in _contentCellPanels[i])
			{
				if (UpdateVisibleChildrenCountAndGetIfAnyAreVisible(panel))
				{
					allButtonsInvisible = false;

					break;
				}
			}
		}

		foreach (var panel in _rowIndependentContentCellPanels)
		{
			if (UpdateVisibleChildrenCountAndGetIfAnyAreVisible(panel))
			{
				allButtonsInvisible = false;
			}
		}

		HasVisibleItems = !allButtonsInvisible;
	}

	private void UpdateVisibleRowCount()
	{
		// With no visible row headers this still gives 1, so this input never feeds 0 into the
		// UniformGrid Rows.
		VisibleRowCount = Math.Max(1, _rowHeaders.Count(row => row.Visibility == Visibility.Visible));
	}

	/// <summary>
	/// Forwards the routed event args as the EventArgs of a plain event with this control as
	/// sender.
	/// </summary>
	public event EventHandler OnWizardButton;
	private void wizardButton_Click(object sender, RoutedEventArgs e)
	{
		OnWizardButton?.Invoke(this, e);
	}
}
