/*
 * Connects a tooth-morphing panel to the view model it finds in its DataContext. When the data
 * context is set, it may wrap the position/shape panel in an expander, fills the three sliders
 * from the view model, subscribes to property changes, and tells the articulator's async helper to
 * show a progress bar and disable the abrasion facets panel while it runs. Slider moves and
 * Ctrl/Shift mouse wheel turns call the view model's abrasion update methods; view model changes
 * are written back to the sliders with their handlers detached. Preview key handlers pass
 * Ctrl/Shift keys to the on-the-fly helper, and a scene view is loaded or unloaded to follow
 * OptionsEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalGUIHelper;
using DentalBaseDotNet;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;

namespace DentalProcessors.Views.ToothPlacement
{
    /// <summary>
    /// Interaction logic for InstantAnatomicToothMorphingView.xaml
    /// </summary>
    public partial class InstantAnatomicToothMorphingView : UserControl
    {
        #region Initialization and Structure
        /// <summary>
        /// Stays null until UseMainExpanderLayout builds it, and once it is set that method returns
        /// early, so the expander layout is built at most once per control.
        /// </summary>
        private Expander? _mainExpander;
        /// <summary>
        /// Created together with the control. It is loaded whenever OptionsEnabled is true, and
        /// unloaded on Unloaded or when OptionsEnabled turns false.
        /// </summary>
        private InstantAnatomicToothMorphingSceneView _sceneView = new();

        public InstantAnatomicToothMorphingView()
        {
            InitializeComponent();
            // Uses whatever DataContext exists during construction; if it is not an
            // IInstantAnatomicToothMorphingViewModel, InitDataContext returns at once and a later
            // DataContextChanged runs it again.
            InitDataContext();
        }

        /// <summary>
        /// The switches below compare these values for equality, one at a time, rather than testing
        /// bits.
        /// </summary>
        public enum InstantAnatomicToothMorphingExpander
        {
            None = 0,
            AdaptationToAntagonist = 0x1,
            MinimumThickness = 0x2,
            MainExpander = 0x5
        }

        /// <summary>
        /// Returns null for None and for any value not listed, and also for the first two cases
        /// when there is no view model. MainExpander always returns true, even when the main
        /// expander layout is not in use.
        /// </summary>
        public bool? ExpanderPossible(InstantAnatomicToothMorphingExpander expander)
        {
            switch (expander)
            {
                case InstantAnatomicToothMorphingExpander.AdaptationToAntagonist:
                    return ViewModel?.OnTheFlyAntagonistAdaptationPossible;
                case InstantAnatomicToothMorphingExpander.MinimumThickness:
                    return ViewModel?.DeformWithMinThicknessEnabled;
                case InstantAnatomicToothMorphingExpander.MainExpander:
                    return true;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null or false result from ExpanderPossible is returned unchanged with nothing
        /// expanded. Because None maps to null, passing None always lands in that branch and
        /// collapses both sub-expanders, which is the only collapsing this method does. Expanding
        /// one expander does not collapse the other.
        /// </summary>
        public bool? SetActiveExpander(InstantAnatomicToothMorphingExpander expander)
        {
            var possible = ExpanderPossible(expander);
            if (!possible.GetValueOrDefault())
            {
                if (expander == InstantAnatomicToothMorphingExpander.None)
                {
                    adaptExpander.IsExpanded = false;
                    minThicknessExpander.IsExpanded = false;
                }
                return possible;
            }

            else if (expander == InstantAnatomicToothMorphingExpander.MainExpander)
            {
                // _mainExpander exists only when the config enables the main expander layout;
                // otherwise the call still reports true without changing anything.
                if (this._mainExpander is not null)
                {
                    this._mainExpander.IsExpanded = true;
                }
                return true;
            }
            else if (expander == InstantAnatomicToothMorphingExpander.AdaptationToAntagonist)
            {
                adaptExpander.IsExpanded = true;
            }
            else if (expander == InstantAnatomicToothMorphingExpander.MinimumThickness)
            {
                minThicknessExpander.IsExpanded = true;
            }
            return true;
        }

        /// <summary>
        /// The config flag is read when this is called, so a caller must call again to see a later
        /// config change. With no view model or config, the result is an empty sequence.
        /// </summary>
        public IEnumerable<HotkeyDefinition> GetHotkeys()
        {
            var configService = this.ViewModel?.ConfigService;
            if (configService is null || !configService.AllowRerunViaHotkey)
            {
                return Array.Empty<HotkeyDefinition>();
            }
            return new[]
            {
                new HotkeyDefinition // CTRL+A = Rerun articulator
                {
                    Key = Key.A,
                    Modifiers = ModifierKeys.Control,
                    HotkeyCommand = new RelayCommand(async (_) =>
                    {
                        // The view model is read again each time the command runs, so the hotkey
                        // acts on the current DataContext and does nothing when dynamic occlusion
                        // is not possible.
                        if (ViewModel is null || !ViewModel.AutoArticulatorViewModel.DynamicOcclusionPossible)
                        {
                            return;
                        }
                        await ViewModel.AutoArticulatorViewModel.RerunArticulatorIfNecesarry(true);
                    })
                },
            };
        }

        #endregion

        #region Base Events and Helper

        /// <summary>
        /// The key handlers are added here and removed in Unloaded, so they are attached only while
        /// the control is in the tree. The scene view is reloaded because Unloaded clears it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PreviewKeyDown += OnTheFlyInstantMorphingHelper_PreviewKeyDown;
            PreviewKeyUp += OnTheFlyInstantMorphingHelper_PreviewKeyUp;
            if (ViewModel is not null && ViewModel.OptionsEnabled)
            {
                _sceneView.LoadDataContext(ViewModel);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewKeyDown -= OnTheFlyInstantMorphingHelper_PreviewKeyDown;
            PreviewKeyUp -= OnTheFlyInstantMorphingHelper_PreviewKeyUp;
            _sceneView.Unload();
        }

        /// <summary>
        /// Cast again on every access, so it is null whenever the DataContext is of another type.
        /// </summary>
        private IInstantAnatomicToothMorphingViewModel ViewModel => DataContext as IInstantAnatomicToothMorphingViewModel;

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitDataContext();
        }

        /// <summary>
        /// Order matters: the layout and sliders are set up first, then handlers are subscribed
        /// with -= before += so that repeated data context changes leave one subscription on the
        /// same view model.
        /// </summary>
        private void InitDataContext()
        {
            if (ViewModel == null)
            {
                return;
            }

            UseMainExpanderLayout();
            ConfigureSlider(ViewModel);

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            ViewModel.AutoArticulatorViewModel.PropertyChanged -= AutoArticulatorViewModel_PropertyChanged;
            ViewModel.AutoArticulatorViewModel.PropertyChanged += AutoArticulatorViewModel_PropertyChanged;

            // If the helper is not an AsyncAwaitHelper, the method returns here, before the scene
            // view load below.
            if (ViewModel.AutoArticulatorViewModel.AsyncAwaitHelperBase is not AsyncAwaitHelper asyncAwaitHelper)
            {
                return;
            }

            // Shows the progress bar and disables the abrasion facets panel while the articulator
            // task runs.
            asyncAwaitHelper.ShowTheseControlsWhileRunning = new List<FrameworkElement>() { this.articulatorInitProgressBar };
            asyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>() { this.StackPanelAbrasionFacets };

            if (ViewModel.OptionsEnabled)
            {
                _sceneView.LoadDataContext(ViewModel);
            }
        }

        /// <summary>
        /// Runs only when the config asks for a main expander and none exists yet. It moves
        /// spPositionShape into a new expander with a translated header, which becomes the first
        /// child of spRoot.
        /// </summary>
        private void UseMainExpanderLayout()
        {
            if (ViewModel is null || ViewModel.ConfigService.UseMainExpander is false || this._mainExpander is not null)
            {
                return;
            }
            // The panel must leave spRoot before it can become the expander's Content, because a
            // WPF element can have only one parent.
            this.spRoot.Children.Remove(this.spPositionShape);
            this._mainExpander = new Expander() { Content = this.spPositionShape, Header = ConfigBase.Translation["LoadSingleToothmodelProcessorNew.PositionShape"] };
            global::DentalGUIHelper.ExpanderGroup.SetName(this._mainExpander, ViewModel.ExpanderGroupName);
            this.spRoot.Children.Insert(0, this._mainExpander);
        }

        /// <summary>
        /// Applies the same show/disable lists to AutoArticulatorAsyncAwaitHelper, which is a
        /// different property from the AsyncAwaitHelperBase set in InitDataContext. This runs on
        /// every property change of the articulator view model.
        /// </summary>
        private void AutoArticulatorViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (ViewModel?.AutoArticulatorViewModel.AutoArticulatorAsyncAwaitHelper is not AsyncAwaitHelper asyncAwaitHelper)
            {
                return;
            }
            asyncAwaitHelper.ShowTheseControlsWhileRunning = new List<FrameworkElement>() { this.articulatorInitProgressBar };
            asyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>() { this.StackPanelAbrasionFacets };
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // ValueChanged is detached while the value is written, so the slider does not call
            // StartOrUpdateAbrasion_AllTeeth back into the view model that just changed. The same
            // pattern is used for the posterior and facet sliders below.
            if (e.PropertyName == nameof(ViewModel.ToothAbrasionRatioFront))
            {
                SliderToothAbrasionRatioFront.ValueChanged -= ToothAbrasionSlider_ValueChanged;
                SliderToothAbrasionRatioFront.Value = ViewModel.ToothAbrasionRatioFront;
                SliderToothAbrasionRatioFront.ValueChanged += ToothAbrasionSlider_ValueChanged;
            }

            if (e.PropertyName == nameof(ViewModel.ToothAbrasionRatioPosterior))
            {
                SliderToothAbrasionRatioPosterior.ValueChanged -= ToothAbrasionSlider_ValueChanged;
                SliderToothAbrasionRatioPosterior.Value = ViewModel.ToothAbrasionRatioPosterior;
                SliderToothAbrasionRatioPosterior.ValueChanged += ToothAbrasionSlider_ValueChanged;
            }

            if (e.PropertyName == nameof(ViewModel.AbrasionFacetsStaticOffset))
            {
                this.AbrasionFacetsSliderStaticOffset.ValueChanged -= AbrasionFacetsSliderStaticOffset_ValueChanged;
                this.AbrasionFacetsSliderStaticOffset.Value = ViewModel.AbrasionFacetsStaticOffset;
                this.AbrasionFacetsSliderStaticOffset.ValueChanged += AbrasionFacetsSliderStaticOffset_ValueChanged;

            }

            // Keeps the scene view's lifetime in step with OptionsEnabled.
            if (e.PropertyName == nameof(ViewModel.OptionsEnabled))
            {
                if (ViewModel.OptionsEnabled)
                {
                    _sceneView.LoadDataContext(ViewModel);
                }
                else
                {
                    _sceneView.Unload();
                }
            }

            // When either abrasion region is off, the panel pulls up with a negative top margin;
            // otherwise it gets even padding. ConfigureSlider applies the same rule when the data
            // context is set.
            if (e.PropertyName == nameof(ViewModel.ToothAbrasionFrontEnabled) || e.PropertyName == nameof(ViewModel.ToothAbrasionPosteriorEnabled))
            {
                if (ViewModel.ToothAbrasionFrontEnabled == false || ViewModel.ToothAbrasionPosteriorEnabled == false)
                {
                    this.PanelToothAbrasion.Margin = new Thickness(0, -8, 0, 0);
                }
                else
                {
                    this.PanelToothAbrasion.Margin = new Thickness(4, 8, 4, 8);
                }
            }
        }

        /// <summary>
        /// Each handler is removed before the seeded value is written and added back afterwards, so
        /// seeding starts no abrasion update and repeated calls keep one subscription each. The
        /// sliders read the viewModel parameter, while the margin check reads the ViewModel
        /// property.
        /// </summary>
        private void ConfigureSlider(IInstantAnatomicToothMorphingViewModel viewModel)
        {
            SliderToothAbrasionRatioFront.ValueChangeCompleted -= ToothAbrasionSlider_ValueChangeCompleted;
            SliderToothAbrasionRatioFront.ValueChanged -= ToothAbrasionSlider_ValueChanged;

            SliderToothAbrasionRatioFront.Value = viewModel.ToothAbrasionRatioFront;

            SliderToothAbrasionRatioFront.ValueChanged += ToothAbrasionSlider_ValueChanged;
            SliderToothAbrasionRatioFront.ValueChangeCompleted += ToothAbrasionSlider_ValueChangeCompleted;

            SliderToothAbrasionRatioPosterior.ValueChangeCompleted -= ToothAbrasionSlider_ValueChangeCompleted;
            SliderToothAbrasionRatioPosterior.ValueChanged -= ToothAbrasionSlider_ValueChanged;

            SliderToothAbrasionRatioPosterior.Value = viewModel.ToothAbrasionRatioPosterior;

            SliderToothAbrasionRatioPosterior.ValueChanged += ToothAbrasionSlider_ValueChanged;
            SliderToothAbrasionRatioPosterior.ValueChangeCompleted += ToothAbrasionSlider_ValueChangeCompleted;

            AbrasionFacetsSliderStaticOffset.ValueChanged -= AbrasionFacetsSliderStaticOffset_ValueChanged;
            AbrasionFacetsSliderStaticOffset.ValueChangeCompleted -= AbrasionFacetsSliderStaticOffset_ValueChangeCompleted;
            // The facet slider's range comes from the view model and is set before the seeded
            // value.
            AbrasionFacetsSliderStaticOffset.MinSlider = viewModel.AbrasionFacetsOff;
            AbrasionFacetsSliderStaticOffset.MaxSlider = viewModel.AbrasionFacetsMax;
            AbrasionFacetsSliderStaticOffset.Value = viewModel.AbrasionFacetsStaticOffset;
            AbrasionFacetsSliderStaticOffset.ValueChanged += AbrasionFacetsSliderStaticOffset_ValueChanged;
            AbrasionFacetsSliderStaticOffset.ValueChangeCompleted += AbrasionFacetsSliderStaticOffset_ValueChangeCompleted;

            if (ViewModel == null)
            {
                return;
            }

            if (ViewModel.ToothAbrasionFrontEnabled == false || ViewModel.ToothAbrasionPosteriorEnabled == false)
            {
                this.PanelToothAbrasion.Margin = new Thickness(0, -8, 0, 0);
            }
            else
            {
                this.PanelToothAbrasion.Margin = new Thickness(4, 8, 4, 8);
            }
        }
        #endregion

        #region Tooth Abrasion Slider

        /// <summary>
        /// Both ratio sliders share this handler, and the sender tells front from posterior. It
        /// acts only when both the old and new values are non-null, passes the slider's current
        /// Value (0.0 if null), and passes whether the thumb is being dragged.
        /// </summary>
        private void ToothAbrasionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (ViewModel == null || e.NewValue is not double newValue || e.OldValue is not double oldValue || sender is not ValueSlider sliderSender)
            {
                return;
            }

            ViewModel.StartOrUpdateAbrasion_AllTeeth(sliderSender.Value ?? 0.0, sender == SliderToothAbrasionRatioFront, sliderSender.ThumbIsDragging);
        }

        /// <summary>
        /// Unlike the ratio handler, this needs only a non-null new value and passes e.NewValue
        /// directly.
        /// </summary>
        private void AbrasionFacetsSliderStaticOffset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (ViewModel == null || e.NewValue is not double newValue || sender is not ValueSlider sliderSender)
            {
                return;
            }

            ViewModel.StartOrUpdateAbrasionFacets(newValue, sliderSender.ThumbIsDragging);
        }

        /// <summary>
        /// A completion caused by the mouse wheel is marked handled and does not end the timed
        /// update; any other completion ends it.
        /// </summary>
        private void ToothAbrasionSlider_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseWheelEvent)
            {
                e.Handled = true;
                return;
            }
            ViewModel?.EndCurrentTimedUpdate();
        }

        /// <summary>
        /// Same wheel rule as the ratio sliders' completion handler.
        /// </summary>
        private void AbrasionFacetsSliderStaticOffset_ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseWheelEvent)
            {
                e.Handled = true;
                return;
            }
            ViewModel?.EndCurrentTimedUpdate();
        }

        /// <summary>
        /// Acts only while Ctrl or Shift is held, read through Windows Forms modifier state. For
        /// example, with a configured delta of 0.05 and a posterior ratio of 0.98, a downward turn
        /// (negative Delta) gives 0.93, and an upward turn gives 1.03, which is clamped to 1.0.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool isCtrlPressed = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) == Keys.Control;
            bool isShiftPressed = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == Keys.Shift;

            if (!isCtrlPressed && !isShiftPressed)
            {
                return;
            }

            if (e == null || ViewModel == null)
            {
                return;
            }
            // Marking the event handled stops it from routing further, for example to a parent
            // that would scroll.
            e.Handled = true;

            double ctrlWheelDelta = ApplicationSettings.OnTheFlyToothAbrasionMouseWheelAbrasionDelta;
            double abrasionRatioDelta = e.Delta < 0 ? -ctrlWheelDelta : ctrlWheelDelta;
            // Each enabled region is updated on its own, posterior first, with isDragging false
            // since a wheel step is not a thumb drag.
            if (ViewModel.ToothAbrasionPosteriorEnabled)
            {
                var newRatio = Math.Clamp(ViewModel.ToothAbrasionRatioPosterior + abrasionRatioDelta, -1.0, 1.0);
                ViewModel.StartOrUpdateAbrasion_AllTeeth(newRatio, false, false);
            }
            if (ViewModel.ToothAbrasionFrontEnabled)
            {
                var newRatio = Math.Clamp(ViewModel.ToothAbrasionRatioFront + abrasionRatioDelta, -1.0, 1.0);
                ViewModel.StartOrUpdateAbrasion_AllTeeth(newRatio, true, false);
            }
        }
        #endregion

        #region Key Down Event

        // Attention: We use a Preview Event since Key Down Events (+ Shift + Ctrl / + Shift) are already bounded in the Render Window. (Also: PreviewKeyDown is received much earlier than KeyDown)
        private void OnTheFlyInstantMorphingHelper_PreviewKeyDown(object sender, KeyEventArgs args)
        {
            // Forwards only while special scaling is active and Ctrl or Shift is held. The WPF Key
            // becomes a virtual-key code cast to Forms Keys, and it is passed with a null sender.
            if (args != null && ViewModel?.OnTheFlyHelper?.OnTheFlyModuleActive_SpecialScaling == true && ((Keyboard.Modifiers & ModifierKeys.Control) > 0 || (Keyboard.Modifiers & ModifierKeys.Shift) > 0))
            {
                args.Handled = true;
                var forms = new System.Windows.Forms.KeyEventArgs((Keys)KeyInterop.VirtualKeyFromKey(args.Key));
                ViewModel.OnTheFlyHelper.OnViewerKeyDown(null, forms);
            }
        }

        private void OnTheFlyInstantMorphingHelper_PreviewKeyUp(object sender, KeyEventArgs args)
        {
            // Key up is forwarded without the modifier check, so a key released after Ctrl or
            // Shift was let go still reaches the helper.
            if (args != null && ViewModel?.OnTheFlyHelper?.OnTheFlyModuleActive_SpecialScaling == true)
            {
                args.Handled = true;
                var forms = new System.Windows.Forms.KeyEventArgs((Keys)KeyInterop.VirtualKeyFromKey(args.Key));
                ViewModel.OnTheFlyHelper.OnViewerKeyUp(null, forms);
            }
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Entering freeforming mode clears both touch screen button activation state arguments;
        /// nothing happens if the scene view has no scene.
        /// </summary>
        private void ButtonOnTheFlyFreeformingModeChecked(object sender, RoutedEventArgs e)
        {
            _sceneView?.Scene?.SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates.None, TouchScreenButtonActivationStates.None);
        }

        /// <summary>
        /// Leaving freeforming mode sets Adapt and Antagonist in both state arguments.
        /// </summary>
        private void ButtonOnTheFlyFreeformingModeUnchecked(object sender, RoutedEventArgs e)
        {
            _sceneView?.Scene?.SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates.Adapt | TouchScreenButtonActivationStates.Antagonist, TouchScreenButtonActivationStates.Adapt | TouchScreenButtonActivationStates.Antagonist);
        }
        #endregion
    }
}
