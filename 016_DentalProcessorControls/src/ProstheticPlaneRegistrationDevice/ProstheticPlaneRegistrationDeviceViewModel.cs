/*
 * Connects a scene and a jaw to a device model that the service loads, and keeps the viewer in
 * step with that model. When a model loads, it subscribes to changes on the model and on its
 * occlusal plane, then adds the model to the viewer. Every later change refreshes this view model
 * and updates the viewer objects through the service. The angle and height properties pass values
 * straight through to the model, so the view never holds its own copy.
 */
using System.Windows.Input;
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice
{
    public class ProstheticPlaneRegistrationDeviceViewModel : ViewModelWithModel<ProstheticPlaneRegistrationDeviceModel>
    {
        internal IScene Scene { get; }
        internal IJaw Jaw { get; }

        /// <summary>
        /// Can be set to another implementation before the model loads; otherwise a new default
        /// service is used.
        /// </summary>
        internal IProstheticPlaneRegistrationDeviceService ProstheticPlaneRegistrationDeviceService { get; set; } = new ProstheticPlaneRegistrationDeviceService();

        public ProstheticPlaneRegistrationDeviceViewModel(IScene scene, IJaw jaw)
        {
            this.Scene = scene;
            this.Jaw = jaw;
        }

        protected override ProstheticPlaneRegistrationDeviceModel OnLoadModel()
        {
            // The model is always requested in the service's Debug mode.
            return this.ProstheticPlaneRegistrationDeviceService.LoadModel(this.Jaw, IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.Debug);
        }

        protected override void OnModelLoaded()
        {
            // Both subscriptions go to the same handler, so a change on the model or on its
            // occlusal plane causes the same refresh and viewer update.
            this.ModelInternal.PropertyChanged += OnModelPropertyChanged;
            this.ModelInternal.OcclusalPlane.PropertyChanged += OnModelPropertyChanged;
            this.ProstheticPlaneRegistrationDeviceService.AddModelToViewer(this.ModelInternal, this.Scene, this.Jaw);
        }

        protected override void OnModelUnloaded(ProstheticPlaneRegistrationDeviceModel oldModel)
        {
            oldModel.PropertyChanged -= OnModelPropertyChanged;
            this.ProstheticPlaneRegistrationDeviceService.UnloadModel(oldModel);
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The view model is refreshed first, then the changed model state is pushed to the
            // viewer objects.
            this.Refresh();
            this.ProstheticPlaneRegistrationDeviceService.UpdateProstheticPlaneRegistrationDeviceViewerObjects(this.ModelInternal);
        }

        public ICommand LoadProstheticPlaneRegistrationDevice
        {
            get
            {
                // Each read of the property builds a new command, which adds the current model to
                // the viewer again with the same scene and jaw.
                return new RelayCommand((obj) => { this.ProstheticPlaneRegistrationDeviceService.AddModelToViewer(this.ModelInternal, this.Scene, this.Jaw); });
            }
        }

        public double AngleCE
        {
            get { return this.ModelInternal.CurrentAngleCEInDeg; }
            // No range check is done here; the value reaches the model as given.
            set { this.ModelInternal.CurrentAngleCEInDeg = value; }
        }

        public double AngleBP
        {
            get { return this.ModelInternal.CurrentAngleBPInDeg; }
            set { this.ModelInternal.CurrentAngleBPInDeg = value; }
        }

        public double OcclusalPlaneHeight
        {
            get
            {
                return this.ModelInternal.OcclusalPlane.CurrentHeight;
            }
            set
            {
                // A change raised by the occlusal plane reaches OnModelPropertyChanged through the
                // subscription made in OnModelLoaded.
                this.ModelInternal.OcclusalPlane.CurrentHeight=value;
            }
        }
    }
}
