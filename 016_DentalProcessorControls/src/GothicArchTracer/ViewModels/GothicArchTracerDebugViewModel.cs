/*
 * Debug view model with commands to load the jaw's gothic arch tracer model, add it to or remove
 * it from the viewer, and mark spline control points with spheres. Scene, Jaw and the three
 * services have no defaults and must be assigned before any command runs. Adding and removing pass
 * the model held from the last load, so loading has to happen first. Each command getter builds a
 * new RelayCommand on every access.
 */
using System.Linq;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.Services;

namespace DentalProcessorControls.GothicArchTracer.ViewModels
{
    public class GothicArchTracerDebugViewModel : ViewModel
    {
        internal IScene Scene { get; set; }
        internal IJaw Jaw { get; set; }
        internal IGothicArchTracerModelLoadingService GothicArchTracerModelLoadingService { get; set; }
        internal IGothicArchTracerVisualizationService GothicArchTracerVisualizationService { get; set; }
        internal IGothicArchTracerMetaDataService GothicArchTracerMetaDataService { get; set; }

        private GothicArchTracerModel _model;

        public ICommand LoadGothicArchTracerModelCommand { 
            get => 
                new RelayCommand((_) =>
                {
                    LoadGothicArchTracerModel(Jaw);
                });
        }

        public ICommand AddGothicArchTracerToViewerCommand
        {
            get =>
                new RelayCommand((_) =>
                {
                    AddGothicArchTracerToViewer();
                });
        }

        public ICommand VisualizeSplineControlPointsCommand {  
            get =>
                    new RelayCommand((_) =>
                    {
                        VisualizeSplineControlPoints();
                    });
        }

        public ICommand RemoveGothicArchTracerFromViewerCommand
        {
            get =>
                    new RelayCommand((_) =>
                    {
                        RemoveGothicArchTracerFromViewer();
                    });
        }
        private void AddGothicArchTracerToViewer()
        {
            GothicArchTracerVisualizationService.AddModelToViewer(_model, Scene, Jaw, false);
        }

        /// <summary>
        /// Uses the jaw's first spline part, or null if there is none. For each of the midline,
        /// inner and outer rim point sets, it creates 0.5-radius spheres colored black, orange and
        /// blue, translated to each point and flagged with SerializationDisabled. A null point set
        /// is skipped. The spheres are not tracked here, so this method does not remove them.
        /// </summary>
        private void VisualizeSplineControlPoints()
        {
            var splinePart = Jaw.AllPartsOfType(ToothPartType.GothicArchTracerSpline).FirstOrDefault();
            if(GothicArchTracerMetaDataService.GetInitialOcclusalRimMidline(splinePart, true) is { } rimMidline)
                foreach (var p in rimMidline)
                {
                    // The scene is cast with as, so a scene that is not a concrete Scene is passed
                    // as null.
                    var sphere = MeshFactoryDotNet.CreateSphere(Scene as Scene, 0.5f);
                    sphere.MatrixToWorld = Matrix4.Translation(p);
                    sphere.ColorDiffuse = System.Drawing.Color.Black;
                    sphere.SerializationDisabled = true;
                }
            if(GothicArchTracerMetaDataService.GetInitialOcclusalRimInner(splinePart, true) is { } rimInner)
                foreach (var p in rimInner)
                {
                    var sphere = MeshFactoryDotNet.CreateSphere(Scene as Scene, 0.5f);
                    sphere.MatrixToWorld = Matrix4.Translation(p);
                    sphere.ColorDiffuse = System.Drawing.Color.Orange;
                    sphere.SerializationDisabled = true;
                }
            if (GothicArchTracerMetaDataService.GetInitialOcclusalRimOuter(splinePart, true) is { } rimOuter)
                foreach (var p in rimOuter)
                {
                    var sphere = MeshFactoryDotNet.CreateSphere(Scene as Scene, 0.5f);
                    sphere.MatrixToWorld = Matrix4.Translation(p);
                    sphere.ColorDiffuse = System.Drawing.Color.Blue;
                    sphere.SerializationDisabled = true;
                }
        }

        private void RemoveGothicArchTracerFromViewer()
        {
            GothicArchTracerVisualizationService.RemoveModelFromViewer(_model, Scene, Jaw);
        }

        /// <summary>
        /// Replaces any previously loaded model and notifies only ModelCanBeAddedToViewer, not
        /// ModelLoaded.
        /// </summary>
        private void LoadGothicArchTracerModel(IJaw jaw)
        {
            _model = GothicArchTracerModelLoadingService.LoadModel(jaw);
            this.RaisePropertyChanged("ModelCanBeAddedToViewer");
        }

        public bool ModelLoaded => _model != null;
        public bool ModelCanBeAddedToViewer => ModelLoaded;
    }
}
