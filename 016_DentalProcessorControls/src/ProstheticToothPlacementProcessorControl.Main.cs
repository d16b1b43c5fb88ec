using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DentalBaseDotNet;
using DentalConfig.Ioc;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalHelperLib.UndoRedo;
using DentalProcessors;

namespace DentalProcessorControls
{
	// The control's main part (fields, constructor, tooth set and preset lists, filters, align control and the
	// handlers its layout wires), which its other rests use and no file held.
	public partial class ProstheticToothPlacementProcessorControl
	{
		#region Fields

		private ProstheticToothPlacementProcessor m_processor;
		private AlignmentEditInterface _alignControl;
		private readonly UndoRedoEngine _undoRedo = new UndoRedoEngine();
		private ProstheticModelAnalysisDataVisualization m_ModelanAlysisVisualization;

		// While non-zero, the selection handlers ignore programmatic changes of the combo boxes.
		private int m_ignoreCustomComboxLibrarySelectionEvents;

		// Set when a remembered preset is in place, so accepting does not apply it again.
		private bool m_PresetModeForbidsApplyOnAccept;

		// Set when the filter changed on the preset tab; the custom tab's lists follow when it is shown again.
		private bool? _FilterChangedDirtyForCustomTab;

		// Where the one filter panel stood in each tab's panel.
		private int? _panelGroupBoxPresetSelectionChildrenIndex_dockPanelFilters;
		private int? _panelGroupBoxToothSetSelection_dockPanelFilters;

		// While the preset list is open, the user browses it: the preset is applied when it closes.
		private bool _comboBoxPresetDropDownOpen;

		private bool _isPresetTabRequiredDueToProductionBlankAlignmentMode;

		private bool _noCompatibleLibrariesAvailable;

		private string _busyDescription;

		#endregion

		public ProstheticToothPlacementProcessorControl()
		{
			InitializeComponent();
			// Both check boxes show and set TeethScalable (Initialize makes the control their data context).
			checkBoxTeethScalable.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(TeethScalable)) { Mode = BindingMode.TwoWay });
			checkBoxTeethScalableForPresets.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(TeethScalable)) { Mode = BindingMode.TwoWay });
		}

		public override IProcessor Processor
		{
			get { return m_processor; }
			set { m_processor = (ProstheticToothPlacementProcessor)value; }
		}

		public override void PrepareControlAction()
		{
			base.PrepareControlAction();
			Initialize();
		}

		#region Properties

		public ProstheticModelAnalysisData ModelAnalysis { get; private set; }

		public IDownloadLibrariesService DownloadLibrariesService { get; set; } = DependencyLocator.GetDependency<IDownloadLibrariesService>();

		public string DownloadMoreURL => ApplicationSettings.ProstheticToothDownloadURL;

		/// <summary>The text the busy control shows while the control works.</summary>
		public string BusyDescription
		{
			get { return _busyDescription; }
			set
			{
				_busyDescription = value;
				RaisePropertyChanged();
			}
		}

		public bool TeethScalable
		{
			get { return (bool)GetValue(TeethScalableProperty); }
			set { SetValue(TeethScalableProperty, value); }
		}

		/// <summary>
		/// With no library to choose from, the tooth set selection is disabled and the download panel shown
		/// instead.
		/// </summary>
		public bool NoCompatibleLibrariesAvailable
		{
			get { return _noCompatibleLibrariesAvailable; }
			set
			{
				_noCompatibleLibrariesAvailable = value;
				GroupBoxToothSetSelection.IsEnabled = !value;
				NoCompatibleLibrariesAvailableErrorPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool IsPresetTabAvailable => ApplicationSettings.TotalProsthesisPresetsEnabled;

		public bool IsPresetTabRequiredDueToProductionBlankAlignmentMode => _isPresetTabRequiredDueToProductionBlankAlignmentMode;

		/// <summary>The filter of the selection lists, as the filter buttons show it (none selected: any).</summary>
		public ProstheticToothPlacementProcessor.ScalableLibraryFilter SelectedScalableLibraryFilter
		{
			get
			{
				if (radioButtonShowOnlyScalable.IsSelected)
					return ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyScalable;
				if (radioButtonShowOnlyNonScalable.IsSelected)
					return ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyNonScalable;
				return ProstheticToothPlacementProcessor.ScalableLibraryFilter.Any;
			}
			set
			{
				radioButtonShowOnlyScalable.IsSelected = value == ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyScalable;
				radioButtonShowOnlyNonScalable.IsSelected = value == ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyNonScalable;
				radioButtonShowAll.IsSelected = value == ProstheticToothPlacementProcessor.ScalableLibraryFilter.Any;
			}
		}

		public ProstheticToothPlacementProcessor.PlacementOfSecondMolar SelectedPlacementOptionForSecondMolar
		{
			get
			{
				if (RadioButtonPlacementOfSecondMolorOptionAlways.IsSelected)
					return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Always;
				if (RadioButtonPlacementOfSecondMolorOptionNever.IsSelected)
					return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Never;
				return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.IfPossible;
			}
			set
			{
				RadioButtonPlacementOfSecondMolorOptionIfPossible.IsSelected = value == ProstheticToothPlacementProcessor.PlacementOfSecondMolar.IfPossible;
				RadioButtonPlacementOfSecondMolorOptionAlways.IsSelected = value == ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Always;
				RadioButtonPlacementOfSecondMolorOptionNever.IsSelected = value == ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Never;
			}
		}

		/// <summary>The preset tab offers Always and Never only; IfPossible selects neither.</summary>
		public ProstheticToothPlacementProcessor.PlacementOfSecondMolar SelectedPlacementOptionForSecondMolarForPresets
		{
			get
			{
				if (RadioButtonPlacementOfSecondMolorForPresetsOptionAlways.IsSelected)
					return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Always;
				if (RadioButtonPlacementOfSecondMolorForPresetsOptionNever.IsSelected)
					return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Never;
				return ProstheticToothPlacementProcessor.PlacementOfSecondMolar.IfPossible;
			}
			set
			{
				RadioButtonPlacementOfSecondMolorForPresetsOptionAlways.IsSelected = value == ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Always;
				RadioButtonPlacementOfSecondMolorForPresetsOptionNever.IsSelected = value == ProstheticToothPlacementProcessor.PlacementOfSecondMolar.Never;
			}
		}

		#endregion

		#region Tooth sets and presets

		// The library's sets and presets that pass the filter, read anew on each call.
		private List<ProstheticToothSet.PosteriorSet> PosteriorSets => ProstheticToothSet.CachedToothSets.OfType<ProstheticToothSet.PosteriorSet>().Where(FilterToothSetByScalingModeAndLibraryRestrictionRegEx).ToList();

		private List<ProstheticToothSet.AnteriorUpperSet> AnteriorUpperSets => ProstheticToothSet.CachedToothSets.OfType<ProstheticToothSet.AnteriorUpperSet>().Where(FilterToothSetByScalingModeAndLibraryRestrictionRegEx).ToList();

		private List<ProstheticToothSet.AnteriorLowerSet> AnteriorLowerSets => ProstheticToothSet.CachedToothSets.OfType<ProstheticToothSet.AnteriorLowerSet>().Where(FilterToothSetByScalingModeAndLibraryRestrictionRegEx).ToList();

		private List<ProstheticToothPreset> Presets => ProstheticToothPreset.CachedPresets.ToList();

		private List<ProstheticToothPreset> PresetsFiltered => Presets.Where(p => MatchesScalableLibraryFilter(p.ScalingMode)).ToList();

		private bool MatchesScalableLibraryFilter(ProstheticToothScalingMode scalingMode)
		{
			switch (SelectedScalableLibraryFilter)
			{
				case ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyScalable:
					return scalingMode == ProstheticToothScalingMode.OptionallyScalable;
				case ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyNonScalable:
					return scalingMode == ProstheticToothScalingMode.NotScalable;
				default:
					return true;
			}
		}

		/// <summary>
		/// A set is listed when it fits the scaling filter and, with a library restriction set, its name
		/// matches the restriction.
		/// </summary>
		private bool FilterToothSetByScalingModeAndLibraryRestrictionRegEx(ProstheticToothSet set)
		{
			if (!MatchesScalableLibraryFilter((ProstheticToothScalingMode)set.ScalingMode.GetValueOrDefault()))
				return false;
			string restriction = ApplicationSettings.ProstheticToothLibraryRestrictionRegEx;
			return string.IsNullOrEmpty(restriction) || Regex.IsMatch(set.Name ?? string.Empty, restriction);
		}

		/// <summary>Groups the items of the list by the property, so the combo box's group headers show.</summary>
		private static void WPFMakeGroupStyleHeaderTemplateWork(IEnumerable items, string groupPropertyName)
		{
			ICollectionView view = CollectionViewSource.GetDefaultView(items);
			if (view != null && view.CanGroup && !view.GroupDescriptions.OfType<PropertyGroupDescription>().Any(g => g.PropertyName == groupPropertyName))
				view.GroupDescriptions.Add(new PropertyGroupDescription(groupPropertyName));
		}

		private bool LibrariesAreSelected()
		{
			return comboBoxPosteriorLeft.SelectedItem != null
				&& comboBoxPosteriorRight.SelectedItem != null
				&& (comboBoxAnteriorUpper.Visibility != Visibility.Visible || comboBoxAnteriorUpper.SelectedItem != null)
				&& (comboBoxAnteriorLower.Visibility != Visibility.Visible || comboBoxAnteriorLower.SelectedItem != null);
		}

		private void UpdateButtonStates()
		{
			buttonPlacePosteriorTeeth.IsEnabled = comboBoxPosteriorLeft.SelectedItem != null && comboBoxPosteriorRight.SelectedItem != null;
			buttonPlaceAnteriorTeeth.IsEnabled = comboBoxAnteriorUpper.SelectedItem != null || comboBoxAnteriorLower.SelectedItem != null;
			buttonReloadOriginalShapes.IsEnabled = LibrariesAreSelected();
			buttonAutoSelectPreset.IsEnabled = PresetsFiltered.Count > 0;
		}

		/// <summary>
		/// The teeth's common value of the switch parameter (set when positive); teeth without it count as
		/// defaultValue. Null when the teeth differ or there are none.
		/// </summary>
		private static bool? GetCombinedParameterForAllTeeth(List<Tooth> teeth, ConstructionParam param, bool defaultValue)
		{
			List<bool> values = teeth.Select(t => t.GetConstructionParamIfSet(param) is double v ? v > 0 : defaultValue).Distinct().ToList();
			return values.Count == 1 ? values[0] : null;
		}

		/// <summary>Presets are required while a part to modify is a production blank alignment part.</summary>
		private void SelectedDenturePresetProductionBlankAlignmentMode_InitializeDefault()
		{
			_isPresetTabRequiredDueToProductionBlankAlignmentMode = Processor.GetAllPartsToModify(false).Any(tp => ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains(tp.PartType));
		}

		/// <summary>The preset list shows the presets that pass the filter; the selection stays while listed.</summary>
		private void ComboboxPresetUpdateFilter()
		{
			object selected = comboBoxPreset.SelectedItem;
			List<ProstheticToothPreset> presets = PresetsFiltered;
			m_ignoreCustomComboxLibrarySelectionEvents++;
			try
			{
				comboBoxPreset.ItemsSource = presets;
				WPFMakeGroupStyleHeaderTemplateWork(presets, "CategoriesForGrouping");
				comboBoxPreset.SelectedItem = selected is ProstheticToothPreset preset && presets.Contains(preset) ? preset : null;
			}
			finally
			{
				m_ignoreCustomComboxLibrarySelectionEvents--;
			}
		}

		private void FilterChanged(object sender, SelectionChangedEventArgs e)
		{
			if (tabItemPreset.IsSelected)
			{
				// The custom tab's lists follow when it is shown again.
				_FilterChangedDirtyForCustomTab = true;
			}
			else
			{
				m_ignoreCustomComboxLibrarySelectionEvents++;
				try
				{
					SetItemsKeepingSelection(comboBoxPosteriorLeft, PosteriorSets);
					SetItemsKeepingSelection(comboBoxPosteriorRight, PosteriorSets);
					SetItemsKeepingSelection(comboBoxAnteriorUpper, AnteriorUpperSets);
					SetItemsKeepingSelection(comboBoxAnteriorLower, AnteriorLowerSets);
				}
				finally
				{
					m_ignoreCustomComboxLibrarySelectionEvents--;
				}
				_FilterChangedDirtyForCustomTab = false;
			}
			ComboboxPresetUpdateFilter();
			UpdateButtonStates();
		}

		private static void SetItemsKeepingSelection(ComboBox comboBox, IList items)
		{
			object selected = comboBox.SelectedItem;
			comboBox.ItemsSource = items;
			WPFMakeGroupStyleHeaderTemplateWork(items, "CategoriesForGrouping");
			comboBox.SelectedItem = selected != null && items.Contains(selected) ? selected : null;
		}

		#endregion

		#region Denture placement

		// The align control's frame starts at the teeth as they stand.
		private Matrix4 DentureInitialPlacement => Matrix4.Identity;

		/// <summary>The prosthetic teeth of the applicable teeth (with onlyVisible, the shown ones only).</summary>
		private IEnumerable<ToothPart> AlignableToothParts(bool onlyVisible)
		{
			return m_processor.ApplicableTeeth
				.Select(t => t[ToothPartType.ToothToBeRestored])
				.Where(p => p != null && (!onlyVisible || p.Visible));
		}

		/// <summary>Moves the align control and its parts to the transformation.</summary>
		private void SetDentureTransformation(Matrix4 transformation)
		{
			if (_alignControl == null)
				return;
			Matrix4 change = transformation * _alignControl.MatrixToWorld.Inverse();
			foreach (ViewerObject child in _alignControl.ChildObjects)
				child.Transform(change);
			_alignControl.MatrixToWorld = transformation;
		}

		private void OnUndoRedoStepApplied(DentureTransformationState step)
		{
			UpdateButtonStates();
		}

		private void OnAlignEditFinished(BasicEditInterface editInterface)
		{
			_undoRedo.Add(new DentureTransformationState(this, _alignControl.MatrixToWorld));
		}

		private void Jaw_OnVisibilityChanged(ViewerObject jaw)
		{
			m_ModelanAlysisVisualization?.UpdateVisibilityFromJaws();
		}

		/// <summary>Placement stored by an earlier run goes back on the align control's frame.</summary>
		private void ApplyPreviousPlacement()
		{
			if (m_processor.PreviousDentureTransformation is Matrix4 previous)
				SetDentureTransformation(previous);
		}

		#endregion

		#region Handlers

		private void comboBoxPosterior_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ignoreCustomComboxLibrarySelectionEvents > 0)
				return;
			UpdateButtonStates();
			if (comboBoxPosteriorLeft.SelectedItem != null && comboBoxPosteriorRight.SelectedItem != null)
				buttonPlacePosteriorTeeth_Click(sender, null);
		}

		private void comboBoxAnteriorUpperOrLower_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ignoreCustomComboxLibrarySelectionEvents > 0)
				return;
			UpdateButtonStates();
			buttonPlaceAnteriorTeeth_Click(sender, null);
		}

		private void buttonPlacePosteriorTeeth_Click(object sender, RoutedEventArgs e)
		{
			if (comboBoxPosteriorLeft.SelectedItem is not ProstheticToothSet.PosteriorSet left || comboBoxPosteriorRight.SelectedItem is not ProstheticToothSet.PosteriorSet right)
				return;
			m_processor.PlacePosteriorTeeth(left, right, SelectedPlacementOptionForSecondMolar, TeethScalable, SelectedScalableLibraryFilter);
			UpdateButtonStates();
		}

		private void buttonPlaceAnteriorTeeth_Click(object sender, RoutedEventArgs e)
		{
			ProstheticToothSet.AnteriorUpperSet upper = comboBoxAnteriorUpper.SelectedItem as ProstheticToothSet.AnteriorUpperSet;
			ProstheticToothSet.AnteriorLowerSet lower = comboBoxAnteriorLower.SelectedItem as ProstheticToothSet.AnteriorLowerSet;
			if (upper == null && lower == null)
				return;
			m_processor.PlaceAnteriorTeeth(upper, lower, TeethScalable, SelectedScalableLibraryFilter);
			UpdateButtonStates();
		}

		/// <summary>Selects the sets that fit the measured jaw and places them.</summary>
		private void buttonAutoSelect_Click(object sender, RoutedEventArgs e)
		{
			Jaw jaw = GetJaw();
			ProstheticToothPlacementProcessor.FindBestPosteriorSets(ModelAnalysis.Distance3436, ModelAnalysis.Distance4446, out ProstheticToothSet.PosteriorSet left, out ProstheticToothSet.PosteriorSet right, jaw, FilterToothSetByScalingModeAndLibraryRestrictionRegEx);
			ProstheticToothPlacementProcessor.FindBestAnteriorSets(ModelAnalysis.Distance1323, out ProstheticToothSet.AnteriorUpperSet upper, out ProstheticToothSet.AnteriorLowerSet lower, jaw, FilterToothSetByScalingModeAndLibraryRestrictionRegEx);
			m_ignoreCustomComboxLibrarySelectionEvents++;
			try
			{
				if (left != null)
					comboBoxPosteriorLeft.SelectedItem = left;
				if (right != null)
					comboBoxPosteriorRight.SelectedItem = right;
				if (upper != null)
					comboBoxAnteriorUpper.SelectedItem = upper;
				if (lower != null)
					comboBoxAnteriorLower.SelectedItem = lower;
			}
			finally
			{
				m_ignoreCustomComboxLibrarySelectionEvents--;
			}
			buttonPlacePosteriorTeeth_Click(sender, e);
			buttonPlaceAnteriorTeeth_Click(sender, e);
		}

		/// <summary>Placing the selected sets again brings back the library shapes.</summary>
		private void buttonReloadOriginalShapes_Click(object sender, RoutedEventArgs e)
		{
			buttonPlacePosteriorTeeth_Click(sender, e);
			buttonPlaceAnteriorTeeth_Click(sender, e);
		}

		private void buttonToggleOcclusalPlane_Click(object sender, RoutedEventArgs e)
		{
			if (m_ModelanAlysisVisualization != null)
				m_ModelanAlysisVisualization.OcclusalPlaneVisible = !m_ModelanAlysisVisualization.OcclusalPlaneVisible;
		}

		private void buttonReset_Click(object sender, RoutedEventArgs e)
		{
			SetDentureTransformation(DentureInitialPlacement);
			_undoRedo.Add(new DentureTransformationState(this, DentureInitialPlacement));
		}

		private void ApplySelectedPreset()
		{
			if (comboBoxPreset.SelectedItem is not ProstheticToothPreset preset)
				return;
			m_processor.PlacePreset(preset, SelectedPlacementOptionForSecondMolarForPresets, TeethScalable);
			UpdateButtonStates();
		}

		private void comboBoxPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ignoreCustomComboxLibrarySelectionEvents > 0 || _comboBoxPresetDropDownOpen)
				return;
			ApplySelectedPreset();
		}

		private void comboBoxPreset_DropDownOpened(object sender, EventArgs e)
		{
			_comboBoxPresetDropDownOpen = true;
		}

		private void comboBoxPreset_DropDownClosed(object sender, EventArgs e)
		{
			_comboBoxPresetDropDownOpen = false;
			ApplySelectedPreset();
		}

		private void ListBoxPlacementOfSecondMolorForPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ignoreCustomComboxLibrarySelectionEvents > 0)
				return;
			ApplySelectedPreset();
		}

		private void checkBoxTeethScalableForPresets_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			if (m_ignoreCustomComboxLibrarySelectionEvents > 0)
				return;
			ApplySelectedPreset();
		}

		/// <summary>Selects the preset that fits the measured jaw (which applies it).</summary>
		private void buttonAutoSelectPreset_Click(object sender, RoutedEventArgs e)
		{
			ProstheticToothPreset preset = ProstheticToothPlacementProcessor.FindBestPreset(ModelAnalysis.Distance1323, ModelAnalysis.Distance3436, ModelAnalysis.Distance4446, PresetsFiltered, GetJaw());
			if (preset != null)
				comboBoxPreset.SelectedItem = preset;
		}

		private async void btnDownloadMoreClick(object sender, RoutedEventArgs e)
		{
			await BtnDownloadMore(null);
		}

		/// <summary>The button of a preset whose libraries are missing asks for that preset's libraries.</summary>
		private async void btnDownloadMorePresetsClick(object sender, RoutedEventArgs e)
		{
			await BtnDownloadMore(((sender as FrameworkElement)?.DataContext as ProstheticToothPreset)?.Name);
		}

		private void GenerateSinglePreviewButtonClick(object sender, RoutedEventArgs e)
		{
			((sender as FrameworkElement)?.DataContext as ProstheticToothPreset)?.GeneratePreview();
		}

		#endregion
	}
}
