/*
 * Hosts the occlusal-plane definition tool: it builds the view model from the injected services,
 * hands it the processor, loads the model and sets it as DataContext. The three sliders and the
 * view model stay in sync in both directions. Slider ValueChanged handlers write into the view
 * model, and PropertyChanged writes back into the sliders under a temporary lock token. Accept and
 * reject requests from the view model are relayed to this control's own events, and their success
 * notifications are re-raised here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    /// <summary>
    /// Interaction logic for DefineOcclusalPlaneToolView.xaml
    /// </summary>
    public partial class DefineOcclusalPlaneToolView : UserControl, IDisposable
    {
        #region Delegates
        /// <summary>
        /// Callback, wether accept operation can succeed or not
        /// </summary>
        /// <param name="model"></param>
        /// <returns>True, if accept operation can succeed</returns>
        public delegate bool OnAcceptEventHandler(object model);

        /// <summary>
        /// Accept success callback
        /// </summary>
        public delegate void OnAcceptSuccessEventHandler();

        /// <summary>
        /// Callback, wether reject operation failes anyhow
        /// </summary>
        /// <returns>True, if reject operation can succeed</returns>
        public delegate bool OnRejectEventHandler();

        /// <summary>
        /// Rejct success callback
        /// </summary>
        public delegate void OnRejectSuccessEventHandler();
        #endregion

        #region Events
        /// <summary>
        /// Accept and Reject handlers can veto by returning false. AcceptSuccess and RejectSuccess
        /// only notify.
        /// </summary>
        public event OnAcceptEventHandler? Accept;
        public event OnRejectEventHandler? Reject;
        public event OnAcceptSuccessEventHandler? AcceptSuccess;
        public event OnRejectSuccessEventHandler? RejectSuccess;
        #endregion

        #region Constructor
        public DefineOcclusalPlaneToolView(object model, IProcessor processor, 
            IProstheticPlaneRegistrationDeviceService utsCADService, 
            IDefineOcclusalPlaneToolCopyService copyService, 
            IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService visualizeService,
            IDefineOcclusalPlaneToolGetOcclusalPlaneService getOcclusalPlaneService,
            DentalData.ISetViewOnJawToothPartService setViewService,
            IDefineOcclusalPlaneToolAverageHeightService averageHeightService
            )
        {
            InitializeComponent();

            // Runs after InitializeComponent, so a null processor throws once the XAML is loaded
            // but before any view model exists. The service arguments are not checked here.
            ArgumentNullException.ThrowIfNull(processor);

            DefineOcclusalPlaneToolViewModel viewModel = new(utsCADService, 
                copyService, 
                visualizeService, 
                getOcclusalPlaneService, 
                setViewService, 
                averageHeightService);

            viewModel.Processor = processor;
            // Processor is assigned before Load, so the view model already has it while loading
            // the model.
            viewModel.Load(model);

            DataContext = viewModel;

            // Subscribed only after Load, so property changes raised during loading do not reach
            // OnPropertyChanged. This is why the sliders are initialized explicitly at the end of
            // the constructor.
            viewModel.PropertyChanged += OnPropertyChanged;

            viewModel.Accept += OnAcceptDelegate;
            viewModel.Reject += OnRejectDelegate;

            // Re-raises the view model's success notifications to this control's subscribers. If
            // none are attached, nothing happens.
            viewModel.AcceptSuccess += () => { AcceptSuccess?.Invoke(); };
            viewModel.RejectSuccess += () => { RejectSuccess?.Invoke(); };

            // Slider ranges are copied from the view model before the current values, then the
            // angle and height values are pushed in.
            this.BipupillaryLineAngleSlider.MinSlider = viewModel.BPMinValue;
            this.BipupillaryLineAngleSlider.MaxSlider = viewModel.BPMaxvalue;
            this.CampersPlaneAngleSlider.MinSlider = viewModel.CEMinValue;
            this.CampersPlaneAngleSlider.MaxSlider = viewModel.CEMaxvalue;
            this.BipupillaryLineAngleSlider.Value = viewModel.CurrentAngleBPInDeg;
            this.CampersPlaneAngleSlider.Value = viewModel.CurrentAngleCEInDeg;
            this.HeightSlider.Value = viewModel.HeightOffset;
        }
        #endregion

        /// <summary>
        /// Shutdown view model
        /// </summary>
        public void Dispose()
        {
            // Only disposes the view model when DataContext implements IDisposable. Any other
            // DataContext is left alone.
            if (DataContext is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        private void CampersPlaneAngleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Ignores the change if DataContext is not this tool's view model.
            if (this.DataContext is not DefineOcclusalPlaneToolViewModel viewModel)
                return;

            // Prefers the slider's unrounded internal value, then the event's NewValue, then 0.
            // For example, a slider showing 12.3 with internal value 12.347 sends 12.347.
            viewModel.CurrentAngleCEInDeg = (sender as ValueSlider)?.ValueInternalNotRounded ?? e.NewValue ?? 0;            
        }

        private void BipupillaryLineAngleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.DataContext is not DefineOcclusalPlaneToolViewModel viewModel)
                return;

            viewModel.CurrentAngleBPInDeg = (sender as ValueSlider)?.ValueInternalNotRounded ?? e.NewValue ?? 0;
        }

        private void HeightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.DataContext is not DefineOcclusalPlaneToolViewModel viewModel)
                return;

            viewModel.HeightOffset = (sender as ValueSlider)?.ValueInternalNotRounded ?? e.NewValue ?? 0;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Safe to cast directly, since this handler is only attached to the view model in the
            // constructor.
            var viewModel = (DefineOcclusalPlaneToolViewModel) sender;

            switch(e.PropertyName)
            {
                case nameof(DefineOcclusalPlaneToolViewModel.CurrentAngleBPInDeg):
                    // The token wraps only this assignment and is disposed right after it. Without
                    // the lock, the slider's ValueChanged handler could write the value back into
                    // the view model and raise this notification again.
                    using (var disposable = new DentalGUIHelper.ValueSlider.ValueChangedEventTemporaryLockToken(BipupillaryLineAngleSlider))
                        BipupillaryLineAngleSlider.Value = viewModel.CurrentAngleBPInDeg;
                    break;
                case nameof(DefineOcclusalPlaneToolViewModel.CurrentAngleCEInDeg):
                    using (var disposable = new DentalGUIHelper.ValueSlider.ValueChangedEventTemporaryLockToken(CampersPlaneAngleSlider))
                        CampersPlaneAngleSlider.Value = viewModel.CurrentAngleCEInDeg;
                    break;
                case nameof(DefineOcclusalPlaneToolViewModel.HeightOffset):
                    using (var disposable = new DentalGUIHelper.ValueSlider.ValueChangedEventTemporaryLockToken(HeightSlider))
                        HeightSlider.Value = viewModel.HeightOffset;
                    break;
            }
        }

        /// <summary>
        /// Callback for OnAccept
        /// </summary>
        bool OnAcceptDelegate(object model)
        {
            // Only an explicit false vetoes. With no subscriber the result is null, and null ==
            // false is false, so acceptance proceeds. With several subscribers, the last handler's
            // return value decides.
            if (Accept?.Invoke(model) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Callback for Reject
        /// </summary>
        bool OnRejectDelegate()
        {
            // Same rule as for accept: no subscriber means the reject may proceed, and only a
            // false result blocks it.
            if (Reject?.Invoke() == false)
                return false;

            return true;
        }
    }
}
