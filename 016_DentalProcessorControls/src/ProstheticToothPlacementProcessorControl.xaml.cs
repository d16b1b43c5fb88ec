/*
 * Builds this tooth placement control's WPF element tree in code and keeps it in step with the
 * processor. InitializeComponent creates three tabs: custom tooth-set selection, preset selection
 * and quick placement. It also creates an undo/redo control, a reset button and an error panel,
 * and attaches every event handler once. Undo/redo steps restore a stored denture matrix through
 * SetDentureTransformation. On tab changes, the align control is attached to or detached from the
 * viewer, and one shared filter panel moves between the custom and preset group panels, with its
 * position in each remembered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.UndoRedo;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for the prosthetic tooth placement processor control.
	/// </summary>
	public partial class ProstheticToothPlacementProcessorControl : IProcessorControl
	{
		#region Inner types

		/// <summary>
		/// Undo and Redo both apply the same stored matrix, so each step is a full snapshot of the
		/// denture transformation rather than a change relative to the previous state.
		/// </summary>
		private sealed class DentureTransformationState : IUndoRedoStep
		{
			public Matrix4 Transformation;
			public ProstheticToothPlacementProcessorControl Control;

			public DentureTransformationState(ProstheticToothPlacementProcessorControl control, Matrix4 transform)
			{
				this.Control = control;
				this.Transformation = transform;
			}

			public void Undo()
			{
				this.Apply();
			}

			public void Redo()
			{
				this.Apply();
			}

			private void Apply()
			{
				this.Control.SetDentureTransformation(this.Transformation);
				// The owner is told only after the matrix has been set, so it sees the restored
				// transformation when it reacts.
				this.Control.OnUndoRedoStepApplied(this);
			}
		}

		#endregion

		#region Layout

		/// <summary>
		/// Self-reference, set at the start of InitializeComponent.
		/// </summary>
		internal ProstheticToothPlacementProcessorControl thisProcessorControl;
		internal TabControl tabControl;
		internal TabItem tabItemCustom;
		internal GroupBox GroupBoxToothSetSelection;
		internal StackPanel panelGroupBoxToothSetSelection;
		internal DockPanel dockPanelFilters;
		internal ListBoxItem radioButtonShowOnlyScalable;
		internal ListBoxItem radioButtonShowOnlyNonScalable;
		internal ListBoxItem radioButtonShowAll;
		internal Label labelPosteriorLeft;
		internal FilterableComboBox comboBoxPosteriorLeft;
		internal Label labelPosteriorRight;
		internal FilterableComboBox comboBoxPosteriorRight;
		internal Label labelAnteriorUpper;
		internal FilterableComboBox comboBoxAnteriorUpper;
		internal Label labelAnteriorLower;
		internal FilterableComboBox comboBoxAnteriorLower;
		internal GroupBox GroupBoxPlacementOfSecondMolar;
		internal ListBoxItem RadioButtonPlacementOfSecondMolorOptionIfPossible;
		internal ListBoxItem RadioButtonPlacementOfSecondMolorOptionAlways;
		internal ListBoxItem RadioButtonPlacementOfSecondMolorOptionNever;
		internal CheckBox checkBoxTeethScalable;
		internal Button buttonAutoSelect;
		internal Button buttonPlacePosteriorTeeth;
		internal Button buttonPlaceAnteriorTeeth;
		internal Button buttonReloadOriginalShapes;
		internal Button buttonToggleOcclusalPlane;
		internal TabItem tabItemPreset;
		internal GroupBox GroupBoxPresetSelection;
		internal StackPanel panelGroupBoxPresetSelection;
		internal Label labelPreset;
		internal FilterableComboBox comboBoxPreset;
		internal GroupBox GroupBoxPlacementOfSecondMolarForPresets;
		internal ListBox ListBoxPlacementOfSecondMolorForPresets;
		internal ListBoxItem RadioButtonPlacementOfSecondMolorForPresetsOptionAlways;
		internal ListBoxItem RadioButtonPlacementOfSecondMolorForPresetsOptionNever;
		internal CheckBox checkBoxTeethScalableForPresets;
		internal Button buttonAutoSelectPreset;
		internal TabItem tabItemQuickPlacement;
		internal InfoBox InitialPlacementHint;
		internal GenericUndoRedoControl undoRedoControl;
		internal ImageAndTextButton resetButton;
		internal StackPanel NoCompatibleLibrariesAvailableErrorPanel;
		internal Image Error_SolverenMessageBox;
		internal TextBlock ImplantLibraryNotAvailableLabel;
		internal Button btnDownloadMore;

		/// <summary>
		/// Set on the first call so later calls to InitializeComponent return at once instead of
		/// building a second element tree and attaching every handler twice.
		/// </summary>
		private bool _contentLoaded;

		/// <summary>
		/// Elements are created, wired and nested bottom-up; fields are assigned before the event
		/// handlers can use them, and the finished grid becomes Content only at the end.
		/// </summary>
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;

			this.thisProcessorControl = this;

			//Templates holding the download / preview buttons
			this.Resources["DownloadMoreButtonTemplate"] = CreateButtonTemplate(this.btnDownloadMoreClick);
			this.Resources["DownloadMorePresetsButtonTemplate"] = CreateButtonTemplate(this.btnDownloadMorePresetsClick);
			this.Resources["GenerateSinglePreviewButtonTemplate"] = CreateButtonTemplate(this.GenerateSinglePreviewButtonClick);

			#region Custom tab

			ListBox listBoxScalableFilter = new ListBox();
			listBoxScalableFilter.SelectionChanged += this.FilterChanged;
			this.radioButtonShowOnlyScalable = new ListBoxItem();
			this.radioButtonShowOnlyNonScalable = new ListBoxItem();
			this.radioButtonShowAll = new ListBoxItem();
			listBoxScalableFilter.Items.Add(this.radioButtonShowOnlyScalable);
			listBoxScalableFilter.Items.Add(this.radioButtonShowOnlyNonScalable);
			listBoxScalableFilter.Items.Add(this.radioButtonShowAll);

			this.dockPanelFilters = new DockPanel();
			this.dockPanelFilters.Children.Add(listBoxScalableFilter);

			this.labelPosteriorLeft = new Label();
			this.comboBoxPosteriorLeft = new FilterableComboBox();
			this.comboBoxPosteriorLeft.SelectionChanged += this.comboBoxPosterior_SelectionChanged;
			this.labelPosteriorRight = new Label();
			this.comboBoxPosteriorRight = new FilterableComboBox();
			this.comboBoxPosteriorRight.SelectionChanged += this.comboBoxPosterior_SelectionChanged;
			this.labelAnteriorUpper = new Label();
			this.comboBoxAnteriorUpper = new FilterableComboBox();
			this.comboBoxAnteriorUpper.SelectionChanged += this.comboBoxAnteriorUpperOrLower_SelectionChanged;
			this.labelAnteriorLower = new Label();
			this.comboBoxAnteriorLower = new FilterableComboBox();
			this.comboBoxAnteriorLower.SelectionChanged += this.comboBoxAnteriorUpperOrLower_SelectionChanged;

			this.panelGroupBoxToothSetSelection = new StackPanel();
			this.panelGroupBoxToothSetSelection.Children.Add(this.dockPanelFilters);
			this.panelGroupBoxToothSetSelection.Children.Add(this.labelPosteriorLeft);
			this.panelGroupBoxToothSetSelection.Children.Add(this.comboBoxPosteriorLeft);
			this.panelGroupBoxToothSetSelection.Children.Add(this.labelPosteriorRight);
			this.panelGroupBoxToothSetSelection.Children.Add(this.comboBoxPosteriorRight);
			this.panelGroupBoxToothSetSelection.Children.Add(this.labelAnteriorUpper);
			this.panelGroupBoxToothSetSelection.Children.Add(this.comboBoxAnteriorUpper);
			this.panelGroupBoxToothSetSelection.Children.Add(this.labelAnteriorLower);
			this.panelGroupBoxToothSetSelection.Children.Add(this.comboBoxAnteriorLower);

			this.GroupBoxToothSetSelection = new GroupBox();
			this.GroupBoxToothSetSelection.Content = this.panelGroupBoxToothSetSelection;

			ListBox listBoxPlacementOfSecondMolar = new ListBox();
			this.RadioButtonPlacementOfSecondMolorOptionIfPossible = new ListBoxItem();
			this.RadioButtonPlacementOfSecondMolorOptionAlways = new ListBoxItem();
			this.RadioButtonPlacementOfSecondMolorOptionNever = new ListBoxItem();
			listBoxPlacementOfSecondMolar.Items.Add(this.RadioButtonPlacementOfSecondMolorOptionIfPossible);
			listBoxPlacementOfSecondMolar.Items.Add(this.RadioButtonPlacementOfSecondMolorOptionAlways);
			listBoxPlacementOfSecondMolar.Items.Add(this.RadioButtonPlacementOfSecondMolorOptionNever);

			this.GroupBoxPlacementOfSecondMolar = new GroupBox();
			this.GroupBoxPlacementOfSecondMolar.Content = listBoxPlacementOfSecondMolar;

			this.checkBoxTeethScalable = new CheckBox();

			this.buttonAutoSelect = new Button();
			this.buttonAutoSelect.Click += this.buttonAutoSelect_Click;
			this.buttonPlacePosteriorTeeth = new Button();
			this.buttonPlacePosteriorTeeth.Click += this.buttonPlacePosteriorTeeth_Click;
			this.buttonPlaceAnteriorTeeth = new Button();
			this.buttonPlaceAnteriorTeeth.Click += this.buttonPlaceAnteriorTeeth_Click;
			this.buttonReloadOriginalShapes = new Button();
			this.buttonReloadOriginalShapes.Click += this.buttonReloadOriginalShapes_Click;
			this.buttonToggleOcclusalPlane = new Button();
			this.buttonToggleOcclusalPlane.Click += this.buttonToggleOcclusalPlane_Click;

			StackPanel panelCustom = new StackPanel();
			panelCustom.Children.Add(this.GroupBoxToothSetSelection);
			panelCustom.Children.Add(this.GroupBoxPlacementOfSecondMolar);
			panelCustom.Children.Add(this.checkBoxTeethScalable);
			panelCustom.Children.Add(this.buttonAutoSelect);
			panelCustom.Children.Add(this.buttonPlacePosteriorTeeth);
			panelCustom.Children.Add(this.buttonPlaceAnteriorTeeth);
			panelCustom.Children.Add(this.buttonReloadOriginalShapes);
			panelCustom.Children.Add(this.buttonToggleOcclusalPlane);

			this.tabItemCustom = new TabItem();
			this.tabItemCustom.Content = panelCustom;

			#endregion

			#region Preset tab

			this.labelPreset = new Label();
			this.comboBoxPreset = new FilterableComboBox();
			this.comboBoxPreset.SelectionChanged += this.comboBoxPreset_SelectionChanged;
			this.comboBoxPreset.DropDownClosed += this.comboBoxPreset_DropDownClosed;
			this.comboBoxPreset.DropDownOpened += this.comboBoxPreset_DropDownOpened;

			this.panelGroupBoxPresetSelection = new StackPanel();
			this.panelGroupBoxPresetSelection.Children.Add(this.labelPreset);
			this.panelGroupBoxPresetSelection.Children.Add(this.comboBoxPreset);

			this.GroupBoxPresetSelection = new GroupBox();
			this.GroupBoxPresetSelection.Content = this.panelGroupBoxPresetSelection;

			this.ListBoxPlacementOfSecondMolorForPresets = new ListBox();
			this.ListBoxPlacementOfSecondMolorForPresets.SelectionChanged += this.ListBoxPlacementOfSecondMolorForPresets_SelectionChanged;
			this.RadioButtonPlacementOfSecondMolorForPresetsOptionAlways = new ListBoxItem();
			this.RadioButtonPlacementOfSecondMolorForPresetsOptionNever = new ListBoxItem();
			this.ListBoxPlacementOfSecondMolorForPresets.Items.Add(this.RadioButtonPlacementOfSecondMolorForPresetsOptionAlways);
			this.ListBoxPlacementOfSecondMolorForPresets.Items.Add(this.RadioButtonPlacementOfSecondMolorForPresetsOptionNever);

			this.GroupBoxPlacementOfSecondMolarForPresets = new GroupBox();
			this.GroupBoxPlacementOfSecondMolarForPresets.Content = this.ListBoxPlacementOfSecondMolorForPresets;

			this.checkBoxTeethScalableForPresets = new CheckBox();
			this.checkBoxTeethScalableForPresets.Checked += this.checkBoxTeethScalableForPresets_CheckedUnchecked;
			this.checkBoxTeethScalableForPresets.Unchecked += this.checkBoxTeethScalableForPresets_CheckedUnchecked;

			this.buttonAutoSelectPreset = new Button();
			this.buttonAutoSelectPreset.Click += this.buttonAutoSelectPreset_Click;

			StackPanel panelPreset = new StackPanel();
			panelPreset.Children.Add(this.GroupBoxPresetSelection);
			panelPreset.Children.Add(this.GroupBoxPlacementOfSecondMolarForPresets);
			panelPreset.Children.Add(this.checkBoxTeethScalableForPresets);
			panelPreset.Children.Add(this.buttonAutoSelectPreset);

			this.tabItemPreset = new TabItem();
			this.tabItemPreset.Content = panelPreset;

			#endregion

			#region Quick placement tab

			this.InitialPlacementHint = new InfoBox();

			this.tabItemQuickPlacement = new TabItem();
			this.tabItemQuickPlacement.Content = this.InitialPlacementHint;

			#endregion

			this.tabControl = new TabControl();
			this.tabControl.Items.Add(this.tabItemCustom);
			this.tabControl.Items.Add(this.tabItemPreset);
			this.tabControl.Items.Add(this.tabItemQuickPlacement);
			this.tabControl.SelectionChanged += this.tabControl_SelectionChanged;

			this.undoRedoControl = new GenericUndoRedoControl();

			this.resetButton = new ImageAndTextButton();
			this.resetButton.Click += this.buttonReset_Click;

			this.Error_SolverenMessageBox = new Image();
			this.ImplantLibraryNotAvailableLabel = new TextBlock();
			this.btnDownloadMore = new Button();
			this.btnDownloadMore.Click += this.btnDownloadMoreClick;

			this.NoCompatibleLibrariesAvailableErrorPanel = new StackPanel();
			this.NoCompatibleLibrariesAvailableErrorPanel.Children.Add(this.Error_SolverenMessageBox);
			this.NoCompatibleLibrariesAvailableErrorPanel.Children.Add(this.ImplantLibraryNotAvailableLabel);
			this.NoCompatibleLibrariesAvailableErrorPanel.Children.Add(this.btnDownloadMore);

			Grid rootGrid = new Grid();
			rootGrid.Children.Add(this.tabControl);
			rootGrid.Children.Add(this.undoRedoControl);
			rootGrid.Children.Add(this.resetButton);
			rootGrid.Children.Add(this.NoCompatibleLibrariesAvailableErrorPanel);

			this.Content = rootGrid;
		}

		/// <summary>
		/// The handler is added through the routed ClickEvent on the factory, so every button the
		/// template produces shares it; a handler can tell the buttons apart only by sender or data
		/// context.
		/// </summary>
		private static DataTemplate CreateButtonTemplate(RoutedEventHandler clickHandler)
		{
			FrameworkElementFactory buttonFactory = new FrameworkElementFactory(typeof(Button));
			buttonFactory.AddHandler(ButtonBase.ClickEvent, clickHandler);
			return new DataTemplate { VisualTree = buttonFactory };
		}

		#endregion

		#region Tooth sets & tabs

		/// <summary>
		/// Computed once when the type is initialised from a fresh default posterior set.
		/// </summary>
		private static readonly int[] DefaultPosteriorSetToothNumbers = new ProstheticToothSet.PosteriorSet().DefaultToothNumbers;

		/// <summary>
		/// Upper anterior numbers come first, followed by the lower ones, in a single array.
		/// </summary>
		private static readonly int[] DefaultAnteriorSetsToothNumbers = new ProstheticToothSet.AnteriorUpperSet().DefaultToothNumbers.Concat(new ProstheticToothSet.AnteriorLowerSet().DefaultToothNumbers).ToArray();

		/// <summary>
		/// Defaults to false until set.
		/// </summary>
		public static readonly DependencyProperty TeethScalableProperty = DependencyProperty.Register(nameof(TeethScalable), typeof(bool), typeof(ProstheticToothPlacementProcessorControl), new UIPropertyMetadata(false));

		/// <summary>
		/// Refreshes the tooth library cache and, only when presets are enabled in settings, the
		/// preset cache, each timed by a benchmark token.
		/// </summary>
		private void InitProstheticToothSets()
		{
			#region ToothLibrary

			using (new BenchmarkToken("ProstheticToothPlacementProcessorControl.InitProstheticToothSets"))
			{
				ProstheticToothSet.UpdateLibraryCache(null, false, this.AsyncAwaitHelper.WatchDog);

				//Add a delegate to ProstheticToothSet so we can still update the relevant GUI elements as applicable, even if the set
				//wasn't selected. Also triggers an immediate refresh (updates all sets).
				if (ProstheticToothSet.RefreshToothLibraryLockedStatusDelegate == null)
				{
					// The delegate is static, so only the first control instance installs it and
					// triggers the immediate refresh; later instances skip both steps.
					ProstheticToothSet.RefreshToothLibraryLockedStatusDelegate = ProstheticToothPlacementProcessor.IsToothLibraryLocked;
					ProstheticToothSet.RefreshToothLibraryLockedStatus();
				}
			}

			#endregion

			#region ToothPresetLibrary

			if (ApplicationSettings.TotalProsthesisPresetsEnabled)
			{
				using (new BenchmarkToken("ProstheticToothPlacementProcessorControl.InitProstheticToothPreset"))
				{
					DentalData.ProstheticToothPreset.UpdateLibraryCache(null, null, false, this.AsyncAwaitHelper.WatchDog);
				}
			}

			#endregion
		}

		/// <summary>
		/// Handles both the attach/detach of alignable parts for quick placement and the relocation
		/// of the filter panel between the custom and preset tabs.
		/// </summary>
		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores events raised before the tab and panel fields exist.
			if ((tabItemCustom is null) || (tabControl is null) || (tabItemPreset is null) || (panelGroupBoxToothSetSelection is null) || (panelGroupBoxPresetSelection is null))
			{
				return;
			}

			if (tabItemQuickPlacement.IsSelected)
			{
				if (this._alignControl is not null)
				{
					// Children are cleared before re-adding so that repeated selection of this tab
					// never adds a part twice, and the align matrix is reset to the initial
					// placement first.
					this._alignControl.ChildObjectRemoveAll();
					this._alignControl.MatrixToWorld = this.DentureInitialPlacement;
					foreach (ToothPart part in this.AlignableToothParts(false))
					{
						this._alignControl.ChildObjectAdd(part, false);
					}
					// Adds production blank alignment parts that have no parent yet; Distinct
					// drops duplicates returned by the processor.
					foreach (ToothPart part in this.Processor.GetAllPartsToModify(false).Where(tp => ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains(tp.PartType) && tp.ChildObjectParent is null).Distinct())
					{
						this._alignControl.ChildObjectAdd(part, false);
					}
					this._alignControl.IsAddedToViewer = true;
				}
			}
			else if (this._alignControl is not null)
			{
				// Leaving the quick placement tab empties the align control and removes it from
				// the viewer.
				this._alignControl.ChildObjectRemoveAll();
				this._alignControl.IsAddedToViewer = false;
			}

			// SelectionChanged is a bubbling routed event, so changes inside nested combo boxes
			// and list boxes also arrive here; the OriginalSource check limits the filter move to
			// real tab switches.
			if ((IsPresetTabAvailable) && (sender == tabControl) && (e is not null) && (e.OriginalSource == tabControl))
			{
				if (tabItemCustom.IsSelected)
				{
					ErrorReporting.AddSessionEvent("FullDentureToothPlacementTabSwitchToCustomMode");
					if (!panelGroupBoxToothSetSelection.Children.Contains(dockPanelFilters))
					{
						if (panelGroupBoxPresetSelection.Children.Contains(dockPanelFilters))
						{
							// Records the filter's position in the preset panel once, so the next
							// move back to presets reuses it.
							if (this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters is null)
							{
								this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters = panelGroupBoxPresetSelection.Children.IndexOf(dockPanelFilters);
							}
							panelGroupBoxPresetSelection.Children.Remove(dockPanelFilters);                            
							// Reinserts at the index saved when the filters left this panel if it
							// is still in range; for example, saved index 0 with nine children
							// inserts at the top, otherwise the filters are appended.
							if ((this._panelGroupBoxToothSetSelection_dockPanelFilters is not null) && (this._panelGroupBoxToothSetSelection_dockPanelFilters.Value < panelGroupBoxToothSetSelection.Children.Count))
							{
								panelGroupBoxToothSetSelection.Children.Insert(this._panelGroupBoxToothSetSelection_dockPanelFilters.Value, dockPanelFilters);
							}
							else
							{
								panelGroupBoxToothSetSelection.Children.Add(dockPanelFilters);
							}
						}
						// A null dirty flag counts as false; a pending filter change made on the
						// preset tab is reapplied to the custom lists.
						if (this._FilterChangedDirtyForCustomTab ?? false)
						{
							this.FilterChanged(this, null);
						}
					}
				}
				else if (tabItemPreset.IsSelected)
				{
					if ((!panelGroupBoxPresetSelection.Children.Contains(dockPanelFilters)) && (panelGroupBoxToothSetSelection.Children.Contains(dockPanelFilters)))
					{
						// Saves the filter's index in the custom panel before removal so it can be
						// restored there later.
						this._panelGroupBoxToothSetSelection_dockPanelFilters = panelGroupBoxToothSetSelection.Children.IndexOf(dockPanelFilters);
						panelGroupBoxToothSetSelection.Children.Remove(dockPanelFilters);
						if (this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters is null)
						{
							// On the first move, the target index comes from application settings.
							this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters = ApplicationSettings.TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndex;
						}
						if ((this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters is not null) && (this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters.Value < panelGroupBoxPresetSelection.Children.Count))
						{
							// When the filters are placed at the very top, the label below gets at
							// least the configured top margin, which is applied only if it is a
							// positive number; for example, a setting of 8 raises a top of 4 to 8
							// and leaves a top of 10 unchanged.
							if ((this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters.Value is 0) && (!double.IsNaN(ApplicationSettings.TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndexMarginOfControlBelowIfZero)) && (ApplicationSettings.TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndexMarginOfControlBelowIfZero > 0))
							{
								Thickness labelPresetMargin = this.labelPreset.Margin;
								if (labelPresetMargin.Top < ApplicationSettings.TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndexMarginOfControlBelowIfZero)
								{
									labelPresetMargin.Top = ApplicationSettings.TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndexMarginOfControlBelowIfZero;
									this.labelPreset.Margin = labelPresetMargin;
								}
							}
							panelGroupBoxPresetSelection.Children.Insert(this._panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters.Value, dockPanelFilters);
						}
						else
						{
							panelGroupBoxPresetSelection.Children.Add(dockPanelFilters);
						}
					}

					// Keeps the preset selection valid for the current filter: a preset absent
					// from the full list is deselected, while one only hidden by the filter widens
					// the filter to Any.
					if ((comboBoxPreset is not null) && (comboBoxPreset.SelectedItem is not null))
					{
						if ((comboBoxPreset.SelectedItem as ProstheticToothPreset) is ProstheticToothPreset preset)
						{
							if (!this.PresetsFiltered.Contains(preset))
							{
								if (!this.Presets.Contains(preset))
								{
									comboBoxPreset.SelectedItem = null;
								}
								else
								{
									this.SelectedScalableLibraryFilter = ProstheticToothPlacementProcessor.ScalableLibraryFilter.Any;
								}
							}
						}
					}

					ErrorReporting.AddSessionEvent("FullDentureToothPlacementTabSwitchToPresetMode");
					// Refreshes the preset combo box contents for the current filter.
					this.ComboboxPresetUpdateFilter();
				}
			}
		}

		#endregion
	}
}
