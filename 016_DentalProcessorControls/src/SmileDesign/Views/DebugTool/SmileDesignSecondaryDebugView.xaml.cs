/*
 * Debug panel for the smile design secondary 3D view. It shares that view's DataContext and offers
 * commands and a camera mode picker that act directly on the view's scene. The camera mode picker
 * reads the live camera mode each time and writes a parsed mode back. The mouth part commands walk
 * the scene's viewer objects and flip visibility or wireframe on each mouth part. The panel
 * depends on the passed view's scene and camera existing for its whole lifetime.
 */
using DentalBaseDotNet;
using DentalProcessorControls.ManualPlanning3D.ViewModels;
using DentalProcessorControls.SmileDesign.ViewModels;
using EnumerableExtensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.Views.DebugTool
{
    public partial class SmileDesignSecondaryDebugView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The view being debugged. All commands and the camera property act on its scene.
        /// </summary>
        SmileDesignSecondaryView _secondaryView;
        SmileDesignSecondaryViewModel _viewModel;
        /// <summary>
        /// Only written, never read; the getter below reads the camera instead.
        /// </summary>
        string _selectedCameraMode;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Unlike the usual pattern this always stores and notifies, even when the value is
        /// unchanged.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            storage = value;
            OnPropertyChanged(propertyName);
        }

        public System.Windows.Input.ICommand EnabledRotatableViewCommand { get; }
        public System.Windows.Input.ICommand EnabledOrthographic { get; }
        public System.Windows.Input.ICommand ToggleMouthPartVisibilityCommand { get; }
        public System.Windows.Input.ICommand ToggleMouthPartWireframeCommand { get; }
        public string SelectedCameraMode
        {
            // Reads the camera itself, so the displayed mode follows changes made outside this
            // panel.
            get => _secondaryView.SceneSecondray.Camera.GetViewMode().ToString();
            set
            {
                SetProperty(ref _selectedCameraMode, value);
                // A value that does not parse leaves the camera unchanged but is still stored and
                // notified. Names taken from CameraModes always parse.
                if(Enum.TryParse<ViewerCamera.ViewMode>(value, out var viewMode))
                {
                    _secondaryView.SceneSecondray.Camera.SetViewMode(viewMode);
                }
               
            }
        }
        /// <summary>
        /// Built once from the ViewMode enum names, so the list matches exactly what the setter can
        /// parse.
        /// </summary>
        public ObservableCollection<string> CameraModes { get; } =
            new ObservableCollection<string>(Enum.GetNames(typeof(ViewerCamera.ViewMode)).ToList());

        public SmileDesignSecondaryDebugView(SmileDesignSecondaryView secondaryView)
        {
            _secondaryView = secondaryView;
            // A hard cast, so a DataContext of another type throws here.
            _viewModel = (SmileDesignSecondaryViewModel)_secondaryView.DataContext;
            // Sharing the view's DataContext lets this panel bind to the same view model as the
            // view.
            DataContext = secondaryView.DataContext;

            // The argument is ignored and the call always passes true.
            EnabledRotatableViewCommand = new DentalGUIHelper.RelayCommand(a => {
                secondaryView.EnableRotatableCamera(true);
            });
            ToggleMouthPartVisibilityCommand = new DentalGUIHelper.RelayCommand(o =>
            {
                // Only ToothPart objects whose part type is MouthPart are affected. Each one is
                // cast to MouthPart to reach CastShadow.
                _secondaryView.SceneSecondray.ViewerObjects
                    .Where(vobj => vobj is DentalData.ToothPart && ((DentalData.ToothPart)vobj).PartType == DentalData.ToothPartType.MouthPart)
                    .ForEach(mp => {
                        ((DentalData.MouthPart)mp).CastShadow = !mp.Visible;
                        // CastShadow is set from the old visibility before the flip, so it ends up
                        // equal to the new visibility. For example, a visible part becomes hidden
                        // and stops casting a shadow.
                        mp.Visible = !mp.Visible;

                    });
            });
            // Flips wireframe on each mouth part independently, so parts that start out different
            // stay different.
            ToggleMouthPartWireframeCommand = new DentalGUIHelper.RelayCommand(o =>
            {
                _secondaryView.SceneSecondray.ViewerObjects
                    .Where(vobj => vobj is DentalData.ToothPart && ((DentalData.ToothPart)vobj).PartType == DentalData.ToothPartType.MouthPart)
                    .ForEach(mp => mp.Wireframe = !mp.Wireframe);
            });

            // Runs last so the get-only commands are already assigned when the XAML is loaded and
            // bound.
            InitializeComponent();
        }
    }
}
