using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls {
	public partial class ShrinkProcessorPartialShrinkSelectControl : UserControl, IDisposable, INotifyPropertyChanged {

		/// <summary>
		/// Raised after any change that affects marking. It is always invoked with ?., so leaving
		/// it unassigned is allowed.
		/// </summary>
		public delegate void SelectionChangedDelagate();
		public SelectionChangedDelagate SelectionChanged;

		/// <summary>
		/// Receives the checked state of checkboxPreserveGingivaIsideTeeth. It is also fired once
		/// on load with the initial state.
		/// </summary>
		public delegate void PreserveGingivaIsideTeethDelagate(bool preserve);
		public PreserveGingivaIsideTeethDelagate PreserveGingivaIsideTeeth;

		/// <summary>
		/// EnableOrDisableAcceptButtonsOfParentControlCommand is triggered on ValueSlider drag start and ValueSlider drag stop to 
		/// disable/enable the Accept buttons during ValueSlider drag to avoid input lag which would lead to many Invokations of SelectionChanged,
		/// which would trigger many executions of
		///		viewModel.CurrentSelectedTeeth = GetSelectedTeethForWPFToothSelectionControl();
		///		plugin.UpdateSelectedTeeth();
		///		viewModel.RecalculateMeshes();
		///		Processor.GetModifiedTeethDataBeforeApply();
		///		results in heavy memory/performance load and a GUI input lag of some seconds.
		///		
		/// There's also a ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag property available that also addresses the problem by
		/// starting calculation only x msec, when the ValueSlider value change stops.
		/// This together with the EnableOrDisableAcceptButtonsOfParentControlCommand method makes it quite smooth for user.
		/// If ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag is set to false, 
		/// it works quite ok too, but still there are input lags.
		///		
		/// However!:
		/// Thickness slider value changes still apply marking but it is faster due to the problem that finding closestNeighborParts/AccumulatedFullPartsClassificationCache needs to be done first.
		/// 
		///	
		/// Setting ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag = true also helps to resolve input lag problem.
		/// </summary>
		public ICommand EnableOrDisableAcceptButtonsOfParentControlCommand { get; set; }


		/// <summary>
		/// Set only by the parameterised constructor. With the parameterless one it stays null,
		/// every property below returns false, and the slider handlers return early.
		/// </summary>
		private ShrinkProcessorControl ShrinkProcessorControl { get; set; }

		/// <summary>
		/// When this control is inherited and instanciated by GingivaShrinkProcessorSelectControl they'll share the same ShrinkProcessorPartialShrinkSelectControl instance.
		/// ExcudePontics = false actives that pontics *are* marked (which is the default for Gingiva Shrink).
		/// ExcudePontics = true actives that pontics are *not* marked (which is the default for Brush Shrink).
		/// </summary>
		private bool? _ExcudePontics = null;
		/// <summary>
		/// An explicit value set through the binding wins. Until then the default comes from the
		/// input: ShrinkAutoBrushDialogPonticsExcludedByDefault when at least one pontic part is
		/// present, otherwise false.
		/// </summary>
		public bool ExcudePontics {
			get {
				if (ShrinkProcessorControl == null || ShrinkProcessorControl.Processor == null) return false;

				// only if it's null then retrieve it from : processor info
				if (_ExcudePontics != null) {
					return _ExcudePontics.GetValueOrDefault(false);
				}

				System.Collections.Generic.List<ToothPart> allPartsForInput = ShrinkProcessorControl.Processor.GetAllPartsForInput(true);
				ToothPart pontic = allPartsForInput.FirstOrDefault(p => DentalData.ToothPartTypeCollection.Pontics.Contains(p.PartType));
				bool showExcludePonticCheckBoxChecked = false;
				if (pontic != null) {
					showExcludePonticCheckBoxChecked = Config.ApplicationSettings.ShrinkAutoBrushDialogPonticsExcludedByDefault;
				}

				return showExcludePonticCheckBoxChecked;
			}

			set {
				_ExcudePontics = value;
			}
		}

		/// <summary>
		/// Enabled only for a mix of pontic and non-pontic parts. All pontics, no pontics, or an
		/// empty list (areAllPontics stays true) all give false.
		/// </summary>
		public bool EnableExcudePonticsCheckbox {
			get {
				if (ShrinkProcessorControl == null || ShrinkProcessorControl.Processor == null) return false;
				System.Collections.Generic.List<ToothPart> allPartsForInput = ShrinkProcessorControl.Processor.GetAllPartsForInput(true);

				bool areAllPontics = true;
				bool falseIfAllAreNotPontics = false;
				allPartsForInput.ForEach(p => {
					areAllPontics = areAllPontics && DentalData.ToothPartTypeCollection.Pontics.Contains(p.PartType);
					falseIfAllAreNotPontics = falseIfAllAreNotPontics || DentalData.ToothPartTypeCollection.Pontics.Contains(p.PartType);
				});
				if (areAllPontics) return false;

				// signaling that EnableExcudePonticsCheckbox cannot be enabled due to faults in data
				if (falseIfAllAreNotPontics == false)
					return false;
				return true;
			}
		}

		public ShrinkProcessorPartialShrinkSelectControl() {
			InitializeComponent();

			// This runs after InitializeComponent so the walk sees the named child controls.
			DentalConfig.VisualTreeConfigurator.Walk(this);

			// With the setting off, the sliders keep their own defaults and ValueChanged fires on
			// every move.
			if (Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag) {
				this.thicknessSlider.IsValueChangedRaisedByTimerToAvoidInputLag = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag;
				this.distanceToTeethSlider.IsValueChangedRaisedByTimerToAvoidInputLag = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag;

				this.thicknessSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerToAvoidInputLagInterval;
				this.distanceToTeethSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerToAvoidInputLagInterval;

				this.thicknessSlider.IfValueChangedRaisedByTimerUseWaitCursor = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerUseWaitCursor;
				this.distanceToTeethSlider.IfValueChangedRaisedByTimerUseWaitCursor = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerUseWaitCursor;
			}
		}

		public ShrinkProcessorPartialShrinkSelectControl(ShrinkProcessorControl shrinkProcessorControl) : this() {
			ShrinkProcessorControl = shrinkProcessorControl;

			// set only for autobrushdialog, as gingivaprocessor
			checkboxExludePontics.Visibility = IsShrinkGingivaProcessor ? Visibility.Collapsed : Visibility.Visible;
			if (IsShrinkGingivaProcessor) {
				checkboxExludePontics.Visibility = Visibility.Collapsed;
				checkboxPreserveGingivaIsideTeeth.Visibility = Visibility.Visible;

				buttonAutomaticMarkingLingual.Visibility = Visibility.Collapsed;

				thicknessSlider.Description = DentalConfig.ConfigBase.Translation["AutomaticMarkingGingivaHeight"];
			}

			
			// The thickness slider maps to ShrinkGingivaHeight in gingiva mode and to
			// ShrinkBrushThickness otherwise. thicknessSlider_ValueChanged repeats the same
			// choice, and the two must stay in step.
			IProcessorControl.ConfigureValueSliderFromParam((ShrinkProcessorControl.Processor as DentalProcessors.ShrinkProcessor).ApplicableTeeth, IsShrinkGingivaProcessor ? ConstructionParam.ShrinkGingivaHeight : ConstructionParam.ShrinkBrushThickness, thicknessSlider, ShrinkProcessorControl.Processor, false);
			// distanceToTeethSlider is configured only in gingiva mode; the XAML hides it
			// otherwise.
			if (IsShrinkGingivaProcessor) {
				IProcessorControl.ConfigureValueSliderFromParam((ShrinkProcessorControl.Processor as DentalProcessors.ShrinkProcessor).ApplicableTeeth, ConstructionParam.InterpolationGapToPreceedingTeeth, distanceToTeethSlider, ShrinkProcessorControl.Processor, false);
			}
		}

		private bool IncludePontics {
			get {
				// A hidden checkbox (gingiva mode) means pontics are never included. An
				// indeterminate state counts as checked, so pontics are excluded.
				if (checkboxExludePontics.Visibility != Visibility.Visible) {
					return false;
				}
				return !checkboxExludePontics.IsChecked.GetValueOrDefault(true);
			}
		}

		/// <summary>
		/// Mode 2 with the current thickness; a null slider value is passed as 0. Unlike the
		/// marking buttons, this does not raise SelectionChanged.
		/// </summary>
		private void buttonRemoveAllMarkers_Click(object sender, RoutedEventArgs e) {
			(ShrinkProcessorControl.Processor as DentalProcessors.ShrinkProcessor).AutoApplyNonShrinkLabels(thicknessSlider.Value.GetValueOrDefault(), 2, IncludePontics);
		}

		private void buttonAutomaticMarkingDependendOnThickness_Click(object sender, RoutedEventArgs e) {
			AutoApplyNonShrinkLabels(0);
			SelectionChanged?.Invoke();
		}

		private void buttonAutomaticMarkingLingual_Click(object sender, RoutedEventArgs e) {
			AutoApplyNonShrinkLabels(1);
			SelectionChanged?.Invoke();
		}

		#region View IsVisible Properties

		public bool IsShrinkGingivaProcessor {
			get {
				if (ShrinkProcessorControl == null) return false;
				return ShrinkProcessorControl.IsShrinkGingivaProcessor;
			}
		}

		#endregion


		private void thicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) {
			if (ShrinkProcessorControl == null || ShrinkProcessorControl.Processor == null || !(ShrinkProcessorControl.Processor is ShrinkProcessor)) {
				return;
			}

			// Subscribers are notified before the new value is written to the teeth below.
			SelectionChanged?.Invoke();


			// we can't use IProcessorControl.ConfigureValueSliderValueFromSelection(thicknessSlider, (processor as ShrinkProcessor).ApplicableTeeth, IsShrinkGingivaProcessor ? ConstructionParam.ShrinkGingivaHeight : ConstructionParam.ShrinkBrushThickness, processor, false);
			// because processor now has autoapplynonshriklabels method applied to values to work differently so exception would occurr:
			// (as values are allowed to be null due to AbutmentProcessorFromNestingGapsOrProximalBoxes.checkToothCanBeProcessed. but then the taskbarmessage of the plugin would say 'when selecting this ToothPart this processor cannot be used'
			// anyway. We set it directly here.

			foreach (var tooth in (ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth) {
				// A null slider value leaves every tooth's stored parameter untouched.
				if (thicknessSlider.Value != null) {
					tooth.SetConstructionParam(IsShrinkGingivaProcessor ? ConstructionParam.ShrinkGingivaHeight : ConstructionParam.ShrinkBrushThickness, thicknessSlider.Value);
				}
			}

			AutoApplyNonShrinkLabelsOnDrag();
		}


		private void distanceToTeethSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) {
			if (ShrinkProcessorControl == null || ShrinkProcessorControl.Processor == null || !(ShrinkProcessorControl.Processor is ShrinkProcessor)) {
				return;
			}

			SelectionChanged?.Invoke();


			// we can't use IProcessorControl.ConfigureValueSliderValueFromSelection(thicknessSlider, (processor as ShrinkProcessor).ApplicableTeeth, IsShrinkGingivaProcessor ? ConstructionParam.ShrinkGingivaHeight : ConstructionParam.ShrinkBrushThickness, processor, false);
			// because processor now has autoapplynonshriklabels method applied to values to work differently so exception would occurr:
			// (as values are allowed to be null due to AbutmentProcessorFromNestingGapsOrProximalBoxes.checkToothCanBeProcessed. but then the taskbarmessage of the plugin would say 'when selecting this ToothPart this processor cannot be used'
			// anyway. We set it directly here.

			foreach (var tooth in (ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth) {
				if (distanceToTeethSlider.Value != null) {
					tooth.SetConstructionParam(ConstructionParam.InterpolationGapToPreceedingTeeth, distanceToTeethSlider.Value);
				}
			}
			AutoApplyNonShrinkLabelsOnDrag();
		}


		/// <summary>
		/// This only runs with the timer setting on, where ValueChanged arrives after the slider
		/// settles. It then does the work of a drag completion (mode 0, as the thickness button) and
		/// re-enables the accept buttons that were disabled at drag start. With the setting off,
		/// nothing is applied here.
		/// </summary>
		private void AutoApplyNonShrinkLabels(int mode) {
			(ShrinkProcessorControl.Processor as DentalProcessors.ShrinkProcessor).AutoApplyNonShrinkLabels(thicknessSlider.Value.GetValueOrDefault(), mode, IncludePontics);
		}

		private void AutoApplyNonShrinkLabelsOnDrag() {
			if (Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag) {
				// same like in mouse up/drag completed:
				AutoApplyNonShrinkLabels(0);
				SelectionChanged?.Invoke();

				// reenable shrink toos
				ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(true);
			}
		}


		private void cbGingivaShrinkPreserveThicknessAroundTeeth_CheckedChanged(object sender, RoutedEventArgs e) {
			Config.ApplicationSettings.ShrinkGingivaPreserveThicknessAroundTeeth = cbButtonGingivaShrinkPreserveThicknessAroundTeeth.IsChecked.GetValueOrDefault(false);
		}

		private void checkboxExludePontics_Checked(object sender, RoutedEventArgs e) {
			SelectionChanged?.Invoke();
		}

		private void checkboxPreserveGingivaIsideTeeth_CheckedUnchecked(object sender, RoutedEventArgs e) {
			PreserveGingivaIsideTeeth?.Invoke(checkboxPreserveGingivaIsideTeeth.IsChecked.GetValueOrDefault(false));
		}

		/// <summary>
		/// Unsubscribing makes this run only once, even if the control is loaded again.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			if (sender is FrameworkElement) {
				(sender as FrameworkElement).Loaded -= UserControl_Loaded;
			}

			// The bindings were evaluated during InitializeComponent, before
			// ShrinkProcessorControl was set, and read false then. Raising these makes them
			// re-read once the control is known.
			RaisePropertyChanged("IsShrinkGingivaProcessor");
			RaisePropertyChanged("ExcudePontics");
			RaisePropertyChanged("EnableExcudePonticsCheckbox");

			cbButtonGingivaShrinkPreserveThicknessAroundTeeth.IsChecked = Config.ApplicationSettings.ShrinkGingivaPreserveThicknessAroundTeeth;

			// Checked/Unchecked only fire on a change, so the initial state is pushed to
			// PreserveGingivaIsideTeeth here. The handler ignores its arguments, so passing nulls
			// is fine.
			checkboxPreserveGingivaIsideTeeth_CheckedUnchecked(null, null);
		}

		#region IDisposable

		private bool disposed = false;

		private PropertyChangedEventHandler dle;

		public void Dispose() {
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
			disposed = true;
		}

		public event PropertyChangedEventHandler PropertyChanged {
			// Lock-free add: if another thread replaced dle between the read and CompareExchange,
			// the loop retries with the fresh value, so no concurrently added handler is lost.
			// Remove works the same way.
			add {
				PropertyChangedEventHandler handler = dle;
				PropertyChangedEventHandler orgHandler;
				do {
					orgHandler = handler;
					PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)global::System.Delegate.Combine(orgHandler, value);
					handler = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref dle, newHandler, orgHandler);
				}
				while(handler != orgHandler);
			}
			remove {
				PropertyChangedEventHandler handler = dle;
				PropertyChangedEventHandler orgHandler;
				do {
					orgHandler = handler;
					PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)global::System.Delegate.Remove(orgHandler, value);
					handler = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref dle, newHandler, orgHandler);
				}
				while(handler != orgHandler);
			}
		}

		protected virtual void RaisePropertyChanged(string propertyName) {
			// The handler is copied to a local so a concurrent remove cannot null the field
			// between the check and the call.
			PropertyChangedEventHandler handler = dle;
			if(handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region WPF Input handling

		/// <summary>
		/// With the timer setting on, the buttons are re-enabled in AutoApplyNonShrinkLabelsOnDrag
		/// when the delayed value change arrives.
		/// </summary>
		private void thicknessSlider_SliderDragStarted(object sender, RoutedEventArgs e) {
			// disable shrink tos
			ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(false);
		}

		private void distanceToTeethSlider_SliderDragStarted(object sender, RoutedEventArgs e) {
			// disable shrink tos
			ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(false);
		}

		/// <summary>
		/// This method is in Command Behaviour style.
		/// 
		/// We use the Command in ShrinkSelectDialog and ShrinkBrushDialog (as AutoBrushDialog resp MaterialDesignThemesWPFDialog to disable OR ENABLE the Accept buttons 
		/// of the selection controls of those dialogs:
		///		AutoProcessorInformationGenerator.ShowViewModelDialogViewModel or AutoProcessorInformationGenerator.ShowViewDialog 
		///		AND
		///		BrushGenerator.ShowViewModelDialogViewModel or BrushGenerator.ShowViewDialog 
		///		AND ENABLE OR DISABLE FOR
		///		NavigationExamplePluginViewModelAdvanced .ShowMaterialDesignThemesWPFDialog 
		///	disable/reenable code is now in ShrinkProcessorControl
		///	
		///	we use this to prevent input lag of DentalGUIHelper.ValueSlider drag .
		/// </summary>
		private void ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(bool enable) {
			// Disabling and re-enabling both depend on this setting; with it off, the parent's
			// buttons are never touched. A null command is skipped.
			if (Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag) {
				if (EnableOrDisableAcceptButtonsOfParentControlCommand != null) {
					EnableOrDisableAcceptButtonsOfParentControlCommand.Execute(enable);
				}
			}
		}

		#endregion
	}
}
