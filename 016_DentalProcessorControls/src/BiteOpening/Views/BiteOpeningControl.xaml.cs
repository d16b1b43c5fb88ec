/*
 * A WPF control that opens the bite by moving the lower and upper jaw through four sliders, two
 * for translation and two for rotation. The constructor builds a bite opening model from the jaw,
 * loads it into a view model and sets that as the DataContext. Slider changes call the view
 * model's translate and rotate methods, and the view model's value changes are written back to the
 * sliders. ModifiedParts decides which jaw parts stay visible and is also passed to the view
 * model. An optional arrow marker shows the rotation axis in the scene, and Dispose detaches from
 * the view model and removes the marker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalProcessorControls.BiteOpening.Models;
using DentalProcessorControls.BiteOpening.ViewModels;
using DentalProcessorControls.BiteOpening.Services;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalConfig;
using EnumerableExtensions;
using DentalData.Config;

namespace DentalProcessorControls.BiteOpening.Views
{
    /// <summary>
    /// Interaktionslogik für BiteOpeningControl.xaml
    /// </summary>
    public partial class BiteOpeningControl : UserControl, IDisposable
    {
        /// <summary>
        /// Defaults to all part types; WPF runs OnMyPropertyChanged only when the effective value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ModifiedPartsProperty =
            DependencyProperty.Register(nameof(ModifiedParts), typeof(ToothPartTypeCollection), typeof(BiteOpeningControl)
                                      , new PropertyMetadata(ToothPartTypeCollection.All, OnMyPropertyChanged));

        /// <summary>
        /// Arrow marker for the rotation axis; stays null when the setting is off, the model has no
        /// axis or there is no scene.
        /// </summary>
        private ViewerObject _rotationAxisViewerObject;

        /// <summary>
        /// Also handed to the view model, so both build models the same way.
        /// </summary>
        internal IBiteOpeningModelFactoryService BiteOpeningModelFactory { get; set; }

        /// <summary>
        /// Accept and reject handlers can return false to stop the action; the success delegates
        /// only report that it completed.
        /// </summary>
        public delegate bool OnAcceptEventHandler();
        public delegate void OnAcceptSuccessEventHandler();
        public delegate bool OnRejectEventHandler();
        public delegate void OnRejectSuccessEventHandler();

        public event OnAcceptEventHandler Accept;
        public event OnRejectEventHandler Reject;
        public event OnAcceptSuccessEventHandler AcceptSuccess;
        public event OnRejectSuccessEventHandler RejectSuccess;

        /// <summary>
        /// Defines modified parts of the jaw (prep, antagonist, etc.).
        /// </summary>
        public ToothPartTypeCollection ModifiedParts
        {
            get => (ToothPartTypeCollection)GetValue(ModifiedPartsProperty);
            set => SetValue(ModifiedPartsProperty, value);
        }

        internal IJaw  Jaw   { get; set; }
        internal IScene Scene { get; set; }

        /// <summary>
        /// Every handler below checks this for null before using it.
        /// </summary>
        private BiteOpeningViewModel DataContextAsBiteOpeningViewModel => DataContext.As<BiteOpeningViewModel>();

        /// <summary>
        /// Builds the bite opening model of the jaw and loads it into a new view model. The sliders
        /// follow the view model's values, and the view model's accept and reject go through this
        /// control's events.
        /// </summary>
        public BiteOpeningControl(IJaw jaw, IScene scene, ToothPartTypeCollection modifiedParts, IBiteOpeningModelFactoryService biteOpeningModelFactory = null)
        {
            // Creates the XAML sliders, which later steps in the constructor write to.
            InitializeComponent();

            Jaw = jaw;
            Scene = scene;
            BiteOpeningModelFactory = biteOpeningModelFactory ?? new BiteOpeningModelFactoryService();

            BiteOpeningModel model = BiteOpeningModelFactory.Create(jaw);
            var viewModel = new BiteOpeningViewModel(modifiedParts, BiteOpeningModelFactory);
            viewModel.Load(model);
            DataContext = viewModel;

            viewModel.PropertyChanged += OnValuePropertyChanged;
            viewModel.Accept += OnAcceptOfViewModelDelegate;
            viewModel.Reject += OnRejectOfViewModelDelegate;
            viewModel.AcceptSuccess += OnAcceptSuccessOfViewModelDelegate;
            viewModel.RejectSuccess += OnRejectSuccessOfViewModelDelegate;
            IsVisibleChanged += OnIsVisibleChanged;

            // Set after DataContext is assigned; set earlier, the change callback would find no
            // view model and would skip both the part visibility update and the hand-over to the
            // view model.
            ModifiedParts = modifiedParts;
            AddRotationAxisViewerObjectToScene(model);

            // The sliders start at the loaded values without moving the jaws again.
            foreach (string name in new[] { nameof(BiteOpeningViewModel.CurrentTranslationLowerJawValue), nameof(BiteOpeningViewModel.CurrentTranslationUpperJawValue),
                                            nameof(BiteOpeningViewModel.CurrentRotationLowerJawValue), nameof(BiteOpeningViewModel.CurrentRotationUpperJawValue) })
                OnValuePropertyChanged(viewModel, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The axis marker is shown only while the control itself is visible.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateRotationAxisVisibility((bool)e.NewValue);
        }

        /// <summary>
        /// In Both mode one lower-jaw slider drives both jaws. For example, moving it to 2.5 calls
        /// TranslateLowerJaw(2.5) and TranslateUpperJaw(2.5), and the upper slider then shows 2.5.
        /// </summary>
        private void BiteOpeningWithTranslationLowerJawSlider_ValueChanged(object sender
                                                                         , RoutedPropertyChangedEventArgs<double?> e)
        {
            if (DataContextAsBiteOpeningViewModel == null)
                return;

            DataContextAsBiteOpeningViewModel.TranslateLowerJaw(e.NewValue.Value);

            // Synchronize slider to viewmodel value
            if (DataContextAsBiteOpeningViewModel.SelectedMode == JawSelectionMode.Both)
            {
                DataContextAsBiteOpeningViewModel.TranslateUpperJaw(e.NewValue.Value);
                BiteOpeningWithTranslationUpperJawSlider.Value = e.NewValue.Value;
            }
        }

        private void BiteOpeningWithTranslationUpperJawSlider_ValueChanged(object sender
                                                                         , RoutedPropertyChangedEventArgs<double?> e)
        {
            // Moves only the upper jaw, even in Both mode.
            DataContextAsBiteOpeningViewModel?.TranslateUpperJaw(e.NewValue.Value);
        }

        private void BiteOpeningWithRotationLowerJawSlider_ValueChanged(object sender
                                                                      , RoutedPropertyChangedEventArgs<double?> e)
        {
            if (DataContextAsBiteOpeningViewModel == null)
                return;

            DataContextAsBiteOpeningViewModel.RotateLowerJaw(e.NewValue.Value);

            // Synchronize slider to viewmodel value
            if (DataContextAsBiteOpeningViewModel.SelectedMode == JawSelectionMode.Both)
            {
                DataContextAsBiteOpeningViewModel.RotateUpperJaw(e.NewValue.Value);
                BiteOpeningWithRotationUpperJawSlider.Value = e.NewValue.Value;
            }
        }

        private void BiteOpeningWithRotationUpperJawSlider_ValueChanged(object sender
                                                                      , RoutedPropertyChangedEventArgs<double?> e)
        {
            DataContextAsBiteOpeningViewModel?.RotateUpperJaw(e.NewValue.Value);
        }

        /// <summary>
        /// Hides/shows the rotation axis marker in the scene.
        /// </summary>
        /// <param name="show">Boolean that defines if the rotation should be shown or hidden.</param>
        public void UpdateRotationAxisVisibility(bool show)
        {
            if (_rotationAxisViewerObject == null)
                return;

            _rotationAxisViewerObject.Visible = show;
        }

        /// <summary>
        /// Shows each jaw part whose type is in ModifiedParts and hides all others. If the
        /// collection holds a single part type, every part of another type is hidden. A null or
        /// empty collection leaves visibility unchanged instead of hiding every part.
        /// </summary>
        private void UpdateVisibility()
        {
            if (DataContextAsBiteOpeningViewModel == null || ModifiedParts.IsNullOrEmpty())
                return;

            Jaw?.AllParts?.ForEach(part => part.Visible = ModifiedParts.Contains(part.PartType));
        }

        /// <summary>
        /// Static dependency-property callback that forwards the change to the instance.
        /// </summary>
        private static void OnMyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BiteOpeningControl)?.OnMyPropertyChanged(e);
        }

        /// <summary>
        /// Visibility is updated first, then the view model receives the new part types if a view
        /// model is set.
        /// </summary>
        private void OnMyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();

            if (DataContextAsBiteOpeningViewModel == null)
                return;

            DataContextAsBiteOpeningViewModel.ModifiedPartTypes = ModifiedParts;
        }

        /// <summary>
        /// Copies one view model value into its matching slider. Property names not listed here are
        /// ignored.
        /// </summary>
        void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be the view model, as only that view model is subscribed.
            var viewModel = (BiteOpeningViewModel)sender;

            switch (e.PropertyName)
            {
                case nameof(BiteOpeningViewModel.CurrentTranslationLowerJawValue):
                    // The token holds back the slider's ValueChanged while the value is set, so
                    // the handlers above don't send the same value back to the view model.
                    using (new ValueSlider.ValueChangedEventTemporaryLockToken(BiteOpeningWithTranslationLowerJawSlider))
                        BiteOpeningWithTranslationLowerJawSlider.Value = viewModel.CurrentTranslationLowerJawValue;
                    break;
                case nameof(BiteOpeningViewModel.CurrentTranslationUpperJawValue):
                    using (new ValueSlider.ValueChangedEventTemporaryLockToken(BiteOpeningWithTranslationUpperJawSlider))
                        BiteOpeningWithTranslationUpperJawSlider.Value = viewModel.CurrentTranslationUpperJawValue;
                    break;
                case nameof(BiteOpeningViewModel.CurrentRotationLowerJawValue):
                    using (new ValueSlider.ValueChangedEventTemporaryLockToken(BiteOpeningWithRotationLowerJawSlider))
                        BiteOpeningWithRotationLowerJawSlider.Value = viewModel.CurrentRotationLowerJawValue;
                    break;
                case nameof(BiteOpeningViewModel.CurrentRotationUpperJawValue):
                    using (new ValueSlider.ValueChangedEventTemporaryLockToken(BiteOpeningWithRotationUpperJawSlider))
                        BiteOpeningWithRotationUpperJawSlider.Value = viewModel.CurrentRotationUpperJawValue;
                    break;

            }
        }

        /// <summary>
        /// Draws the rotation axis as an arrow centred on the axis location and replaces any
        /// earlier marker.
        /// </summary>
        private void AddRotationAxisViewerObjectToScene(BiteOpeningModel model)
        {
            if (!ApplicationSettings.BiteOpeningVisualizeRotationAxis || model?.RotationAxis == null)
                return;

            _rotationAxisViewerObject?.Dispose();
            // The ends lie 55 direction lengths on each side of the location. For example,
            // location (0,0,0) and direction (0,0,1) give (0,0,-55) and (0,0,55).
            Vec3 startAxis = model.RotationAxis.Location - model.RotationAxis.Direction * 55;
            Vec3 endAxis = model.RotationAxis.Location + model.RotationAxis.Direction * 55;

            // With no scene the marker stays null, and the visibility updates then do nothing.
            _rotationAxisViewerObject = Scene?.AddArrowMarker(startAxis, endAxis, ColorParams.GetColor("BiteOpeningRotationAxisColor"), true);
            // serialization not really needed, it can even be in the way when loading and restoring bite opening
            // when set, the bite opening axis would be loaded and with dispose disable its rotational axis doesnt move with it
            if (_rotationAxisViewerObject != null)
                _rotationAxisViewerObject.SerializationDisabled = true;
        }

        /// <summary>
        /// Releases the control's ties to the view model and the scene marker.
        /// </summary>
        public void Dispose()
        {
            if (DataContextAsBiteOpeningViewModel != null)
            {
                // Removed before Unload and Cleanup, so value changes those calls may raise no
                // longer reach the sliders.
                DataContextAsBiteOpeningViewModel.PropertyChanged -= OnValuePropertyChanged;
            }
            _rotationAxisViewerObject?.Dispose();
            // Cleared so UpdateRotationAxisVisibility becomes a no-op afterwards.
            _rotationAxisViewerObject = null;

            DataContextAsBiteOpeningViewModel?.Unload();
            DataContextAsBiteOpeningViewModel?.Cleanup();
        }

        /// <summary>
        /// With no Accept handler this returns true. With several handlers, Invoke returns only the
        /// last handler's result.
        /// </summary>
        private bool OnAcceptOfViewModelDelegate()
        {
            if (Accept?.Invoke() == false) return false;
            return true;
        }

        private bool OnRejectOfViewModelDelegate()
        {
            // Same rule as accept: only a false result from the last Reject handler stops the
            // reject.
            if (Reject?.Invoke() == false) return false;
            return true;
        }

        private void OnAcceptSuccessOfViewModelDelegate()
        {
            // Forwards the view model's completed accept to this control's subscribers.
            AcceptSuccess?.Invoke();
        }

        private void OnRejectSuccessOfViewModelDelegate()
        {
            // Forwards the view model's completed reject to this control's subscribers.
            RejectSuccess?.Invoke();
        }
    }
}
