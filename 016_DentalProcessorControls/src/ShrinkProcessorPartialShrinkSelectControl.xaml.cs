/*
 * A WPF panel that edits the partial-shrink marking settings of the processor owned by a parent
 * ShrinkProcessorControl. It has a thickness slider, a distance-to-teeth slider, marking buttons
 * and checkboxes. Slider changes are written as construction parameters onto every applicable
 * tooth, and listeners are told through the SelectionChanged and PreserveGingivaIsideTeeth
 * delegates. When the timer-based slider setting is on, dragging disables the parent's accept
 * buttons and each timed value change re-runs the marking and enables them again. The panel only
 * works after the constructor that takes the parent; with the parameterless one, the handlers
 * return early and the computed properties report false.
 */
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Runtime.CompilerServices;
using IProcessor = DentalHelperLib.IProcessor;
using ProcessorViewBase = DentalHelperLib.ProcessorViewBase;
using IProcessorControl = DentalHelperLib.IProcessorControl;
using ConstructionParam = DentalData.ConstructionParam;
using Tooth = DentalData.Tooth;
using ToothPart = DentalData.ToothPart;
using Config = DentalData.Config;
using ToothPartType = DentalData.ToothPartType;
using ToothPartTypeCollection = DentalData.ToothPartTypeCollection;
using ConfigBase = DentalConfig.ConfigBase;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ShrinkProcessorPartialShrinkSelectControl.xaml
    /// </summary>
    public partial class ShrinkProcessorPartialShrinkSelectControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the parent and executed with a bool parameter (false at drag start, true after
        /// re-marking), but only while the timer-based slider setting is on.
        /// </summary>
        public ICommand EnableOrDisableAcceptButtonsOfParentControlCommand { get; set; }

        public delegate void SelectionChangedDelagate();
        /// <summary>
        /// Public multicast delegate field, so any holder can add or replace handlers; every call
        /// site checks it for null before invoking.
        /// </summary>
        public SelectionChangedDelagate SelectionChanged;

        public delegate void PreserveGingivaIsideTeethDelagate(bool preserve);
        public PreserveGingivaIsideTeethDelagate PreserveGingivaIsideTeeth;

        /// <summary>
        /// Stays null when the parameterless constructor is used; every handler and computed
        /// property checks for that.
        /// </summary>
        private ShrinkProcessorControl ShrinkProcessorControl { get; set; }

        public ShrinkProcessorPartialShrinkSelectControl()
        {
            InitializeComponent();

            DentalConfig.VisualTreeConfigurator.Walk(this);
            // The interval and wait-cursor settings are copied only when timer mode is on;
            // otherwise both sliders keep the values the control already has.
            if (Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag)
            {
                thicknessSlider.IsValueChangedRaisedByTimerToAvoidInputLag = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag;
                distanceToTeethSlider.IsValueChangedRaisedByTimerToAvoidInputLag = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag;

                thicknessSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerToAvoidInputLagInterval;
                distanceToTeethSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerToAvoidInputLagInterval;

                thicknessSlider.IfValueChangedRaisedByTimerUseWaitCursor = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerUseWaitCursor;
                distanceToTeethSlider.IfValueChangedRaisedByTimerUseWaitCursor = Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerUseWaitCursor;
            }
        }

        public ShrinkProcessorPartialShrinkSelectControl(ShrinkProcessorControl shrinkProcessorControl) : this()
        {
            // Must be assigned before the next lines, because IsShrinkGingivaProcessor reads this
            // property and is false while it is null.
            this.ShrinkProcessorControl = shrinkProcessorControl;

            this.checkboxExludePontics.Visibility = this.IsShrinkGingivaProcessor ? Visibility.Collapsed : Visibility.Visible;
            if (this.IsShrinkGingivaProcessor)
            {
                this.checkboxExludePontics.Visibility = Visibility.Collapsed;
                this.checkboxPreserveGingivaIsideTeeth.Visibility = Visibility.Visible;
                this.buttonAutomaticMarkingLingual.Visibility = Visibility.Collapsed;
                this.thicknessSlider.Description = ConfigBase.Translation["AutomaticMarkingGingivaHeight"];
            }

            // The thickness slider is bound to a different construction parameter per mode: the
            // gingiva marking thickness in gingiva mode, the general marking thickness otherwise.
            // The distance slider is configured only in gingiva mode.
            IProcessorControl.ConfigureValueSliderFromParam((ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth, this.IsShrinkGingivaProcessor ? ConstructionParam.SHRINK_GINGIVA_MARKING_THICKNESS : ConstructionParam.SHRINK_PROC_MARKING_THICKNESS, thicknessSlider, ShrinkProcessorControl.Processor, false);
            if (this.IsShrinkGingivaProcessor)
            {
                IProcessorControl.ConfigureValueSliderFromParam((ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth, ConstructionParam.SHRINK_GINGIVA_DISTANCE_TO_TEETH, distanceToTeethSlider, ShrinkProcessorControl.Processor, false);
            }
        }

        /// <summary>
        /// True only when the exclude box is shown and explicitly unchecked; an indeterminate
        /// (null) state or a collapsed box, as in gingiva mode, gives false.
        /// </summary>
        bool IncludePontics => this.checkboxExludePontics.Visibility == Visibility.Visible && this.checkboxExludePontics.IsChecked == false;

        /// <summary>
        /// Calls the processor directly with the current thickness, 0 if the slider is empty, and
        /// mode 2. Unlike the two marking buttons, it does not raise SelectionChanged.
        /// </summary>
        private void buttonRemoveAllMarkers_Click(object sender, RoutedEventArgs e)
        {
            (ShrinkProcessorControl.Processor as ShrinkProcessor).AutoApplyNonShrinkLabels(thicknessSlider.Value ?? 0, 2, IncludePontics);
        }

        private void buttonAutomaticMarkingDependendOnThickness_Click(object sender, RoutedEventArgs e)
        {
            AutoApplyNonShrinkLabels(0);
            if (this.SelectionChanged != null) { this.SelectionChanged(); }
        }
        private void buttonAutomaticMarkingLingual_Click(object sender, RoutedEventArgs e)
        {
            AutoApplyNonShrinkLabels(1);
            if (this.SelectionChanged != null) { this.SelectionChanged(); }
        }

        public bool IsShrinkGingivaProcessor => ShrinkProcessorControl?.IsShrinkGingivaProcessor ?? false;

        /// <summary>
        /// Null means the user has not chosen yet, so the getter falls back to a computed default.
        /// </summary>
        bool? _ExcudePontics = null;
        public bool ExcudePontics
        {
            get
            {
                // Without a parent or processor there is nothing to inspect, so the default is
                // false.
                if (this.ShrinkProcessorControl == null || this.ShrinkProcessorControl.Processor == null)
                {
                    return false;
                }
                if (this._ExcudePontics.HasValue)
                {
                    return this._ExcudePontics.GetValueOrDefault(false);
                }
                // Default when no value was set: true only if some input part is a pontic type and
                // the application setting excludes pontics by default. For example, parts [crown,
                // pontic] with the setting on give true; parts with no pontic give false whatever
                // the setting.
                var firstPontic = this.ShrinkProcessorControl.Processor.GetAllPartsForInput(true).FirstOrDefault(p => ToothPartTypeCollection.Pontics.Contains(p.PartType));
                return firstPontic != null && Config.ApplicationSettings.ShrinkAutoBrushDialogPonticsExcludedByDefault;
            }
            set
            {
                this._ExcudePontics = value;
            }
        }

        public bool EnableExcudePonticsCheckbox
        {
            get
            {
                if (this.ShrinkProcessorControl == null || this.ShrinkProcessorControl.Processor == null)
                {
                    return false;
                }
                // The box is enabled only for a mix of part types. [pontic, pontic] leaves
                // areAllPontics true, so the result is false. [crown] never sets the second flag,
                // so it is false. [crown, pontic] gives true. An empty list keeps areAllPontics
                // true and gives false.
                var parts = this.ShrinkProcessorControl.Processor.GetAllPartsForInput(true);

                bool areAllPontics = true;
                bool falseIfAllAreNotPontics = false;
                parts.ForEach(p => 
                {
                    areAllPontics &= ToothPartTypeCollection.Pontics.Contains(p.PartType);
                    falseIfAllAreNotPontics |= ToothPartTypeCollection.Pontics.Contains(p.PartType);
                });
                if (areAllPontics || falseIfAllAreNotPontics == false)
                {
                    return false;
                }
                return true;
            }
        }

        private void thicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Returns when there is no parent, no processor, or the processor is not a
            // ShrinkProcessor.
            if (this.ShrinkProcessorControl == null || this.ShrinkProcessorControl.Processor == null || (this.ShrinkProcessorControl.Processor as ShrinkProcessor) == null)
            {
                return;
            }
            // SelectionChanged fires before the new value is stored on the teeth. In timer mode it
            // fires a second time after re-marking.
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged();
            }

            foreach (var toothElement in (this.ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth)
            {
                // A cleared (null) slider value leaves every tooth's parameter unchanged.
                if (this.thicknessSlider.Value != null)
                {
                    toothElement.SetConstructionParam(this.IsShrinkGingivaProcessor ? ConstructionParam.SHRINK_GINGIVA_MARKING_THICKNESS : ConstructionParam.SHRINK_PROC_MARKING_THICKNESS, this.thicknessSlider.Value);
                }
            }

            AutoApplyNonShrinkLabelsOnDrag();
        }

        private void distanceToTeethSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Same guards and order as the thickness handler, but this handler always writes the
            // gingiva distance parameter.
            if (this.ShrinkProcessorControl == null || this.ShrinkProcessorControl.Processor == null || (this.ShrinkProcessorControl.Processor as ShrinkProcessor) == null)
            {
                return;
            }
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged();
            }

            foreach (var toothElement in (this.ShrinkProcessorControl.Processor as ShrinkProcessor).ApplicableTeeth)
            {
                if (this.distanceToTeethSlider.Value != null)
                {
                    toothElement.SetConstructionParam(ConstructionParam.SHRINK_GINGIVA_DISTANCE_TO_TEETH, this.distanceToTeethSlider.Value);
                }
            }

            AutoApplyNonShrinkLabelsOnDrag();
        }

        /// <summary>
        /// Runs only in timer mode. It re-runs marking mode 0, the same mode as the thickness button,
        /// and re-enables the accept buttons that drag start disabled. Without timer mode, slider
        /// changes do not re-mark.
        /// </summary>
        private void AutoApplyNonShrinkLabelsOnDrag()
        {
            if (Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag)
            {
                AutoApplyNonShrinkLabels(0);
                if (this.SelectionChanged != null) { this.SelectionChanged(); }
                
                ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(true);
            }
        }

        /// <summary>
        /// Only notifies listeners; the pontic choice is read later through IncludePontics.
        /// </summary>
        private void checkboxExludePontics_Checked(object sender, RoutedEventArgs e)
        {
            if (this.SelectionChanged != null) { this.SelectionChanged(); }
        }

        private void checkboxPreserveGingivaIsideTeeth_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox is reported as false.
            if (this.PreserveGingivaIsideTeeth != null) { this.PreserveGingivaIsideTeeth(this.checkboxPreserveGingivaIsideTeeth.IsChecked ?? false); }
        }

        /// <summary>
        /// The handler detaches itself, so the work below runs only on the first Loaded event even
        /// if the control is loaded again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                (sender as FrameworkElement).Loaded -= this.UserControl_Loaded;
            }
            // These computed properties depend on ShrinkProcessorControl, which is set after
            // construction, so bindings are refreshed here once the control is in the tree.
            RaisePropertyChanged("IsShrinkGingivaProcessor");
            RaisePropertyChanged("ExcudePontics");
            RaisePropertyChanged("EnableExcudePonticsCheckbox");
            cbButtonGingivaShrinkPreserveThicknessAroundTeeth.IsChecked = DentalData.Config.ApplicationSettings.ShrinkGingivaPreserveThicknessAroundTeeth;

            // Called with null arguments to push the initial checkbox state to the
            // PreserveGingivaIsideTeeth listener; this works because the handler ignores sender
            // and e.
            checkboxPreserveGingivaIsideTeeth_CheckedUnchecked(null, null);
        }


        /// <summary>
        /// Disables the parent's accept buttons for the length of the drag (timer mode only).
        /// AutoApplyNonShrinkLabelsOnDrag enables them again once the timed value change has been
        /// processed.
        /// </summary>
        private void thicknessSlider_SliderDragStarted(object sender, RoutedEventArgs e)
        {
            ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(false);
        }

        private void distanceToTeethSlider_SliderDragStarted(object sender, RoutedEventArgs e)
        {
            ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(false);
        }

        private void ExecuteEnableOrDisableAcceptButtonsOfParentControlCommand(bool enable)
        {
            // Outside timer mode the accept buttons are never toggled from this panel, because
            // slider changes there do not re-run the marking.
            if(DentalData.Config.ApplicationSettings.ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag == true)
            {
                if (this.EnableOrDisableAcceptButtonsOfParentControlCommand != null)
                {
                    this.EnableOrDisableAcceptButtonsOfParentControlCommand.Execute(enable);
                }
            }
        }



        #region IDisposable Implemented

        private bool disposed = false;

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(disposing: true);
        }
        #endregion IDisposable Implemented

        #region INotifyPropertyChanged Implemented
        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance, even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Implemented
    }
}
