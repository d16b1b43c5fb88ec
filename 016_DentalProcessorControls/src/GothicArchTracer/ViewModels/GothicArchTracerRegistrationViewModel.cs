/*
 * Parent view model for the gothic arch tracer registration step. It takes the jaw and scene from
 * the processor, creates the services, the manual and auto models and their child view models, and
 * hides every jaw part except the tracer parts. On load it shows the device model and the tracer
 * model in the viewer and activates exactly one child, chosen by IsManualRegistrationExpended.
 * Unloading reverses this. Undo and redo are forwarded to the auto child.
 */
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.Services;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
using DentalProcessors;
using EnumerableExtensions;

namespace DentalProcessorControls.GothicArchTracer.ViewModels
{
    public class GothicArchTracerRegistrationViewModel : ViewModel
    {
        private ProstheticPlaneRegistrationDeviceModel _ProstheticPlaneRegistrationDeviceModel;
        private GothicArchTracerManualRegistrationModel _manualRegistrationModel;
        private GothicArchTracerAutoRegistrationModel _autoRegistrationModel;
        private bool _isManualRegistrationExpended;
        
        internal Scene Scene { get; }
        internal Jaw Jaw { get; }
        internal IProstheticPlaneRegistrationDeviceService ProstheticPlaneRegistrationDeviceService { get; }
        internal IGothicArchTracerRegistrationConfigService GothicArchTracerRegistrationConfigServiceInstance { get; set; } =
            GothicArchTracerRegistrationConfigService.DefaultInstance;
        internal IGothicArchTracerModelLoadingService GothicArchTracerModelLoadingService { get; }
        internal IGothicArchTracerVisualizationService GothicArchTracerVisualizationService { get; }
        internal IGothicArchTracerMetaDataService GothicArchTracerMetaDataService { get; }

        public GothicArchTracerAutoRegistrationViewModel GothicArchTracerAutoRegistrationVm { get; }
        public GothicArchTracerManualRegistrationViewModel GothicArchTracerManualRegistrationVm { get; }

        public GothicArchTracerRegistrationViewModel(IProcessor processor, AsyncAwaitHelper asyncAwaitHelper)
        {
            Jaw = processor?.GetJaw();
            // The scene comes from the first jaw part; it is null when there is no processor, no
            // jaw or no parts.
            Scene = Jaw?.AllParts.IsNullOrEmpty() ?? true ? null : Jaw.AllParts[0].Scene;
            ProstheticPlaneRegistrationDeviceService = new ProstheticPlaneRegistrationDeviceService();
            GothicArchTracerModelLoadingService = new GothicArchTracerModelLoadingService();
            GothicArchTracerVisualizationService = new GothicArchTracerVisualizationService();
            GothicArchTracerMetaDataService = new GothicArchTracerMetaDataService();

            _manualRegistrationModel = new GothicArchTracerManualRegistrationModel(Jaw, Scene, processor?.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly());
            // The tracer model is loaded once, at construction. A processor of any other type
            // becomes a null processor in the auto model.
            _autoRegistrationModel = new GothicArchTracerAutoRegistrationModel(processor as GothicArchTracerRegistrationProcessor, GothicArchTracerModelLoadingService.LoadModel(processor?.GetJaw()));
            // The scene and jaw given here are replaced in the child's OnLoad by those of the auto
            // model.
            GothicArchTracerAutoRegistrationVm = new GothicArchTracerAutoRegistrationViewModel(asyncAwaitHelper, processor?.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly(), processor?.GetScene(), processor?.GetJaw());
            GothicArchTracerManualRegistrationVm = new GothicArchTracerManualRegistrationViewModel();

            // Both steps dereference Jaw directly and therefore need a processor that returns a
            // jaw.
            InitVisibility();
            InitUseVertexColoring();
        }

        protected override void OnLoad(object m_model)
        {
            base.OnLoad(m_model);
            // The device model is loaded before UpdateSubViewModels, so the auto child already
            // holds it when its OnLoad toggles the bite fork's visibility.
            LoadProstheticPlaneRegister();
            LoadGothicArchTracer();
            UpdateSubViewModels();
        }

        protected override void OnUnload()
        {
            // The children are unloaded first, which clears the auto child's points before the
            // models leave the viewer.
            base.OnUnload();
            GothicArchTracerAutoRegistrationVm.Unload();
            GothicArchTracerManualRegistrationVm.Unload();
            UnloadProstheticPlaneRegister();
            UnloadGothicArchTracer();
        }

        public bool IsManualRegistrationExpended
        {
            get => _isManualRegistrationExpended;
            // There is no check for a change, so every assignment reloads the active child. In
            // auto mode that resets the selection mode to Left.
            set
            {
                _isManualRegistrationExpended = value;
                UpdateSubViewModels();
            }
        }

        /// <summary>
        /// Loads one child and unloads the other, so at most one registration mode is active at a
        /// time.
        /// </summary>
        private void UpdateSubViewModels()
        {
            if (IsManualRegistrationExpended)
            {
                GothicArchTracerAutoRegistrationVm.Unload();
                GothicArchTracerManualRegistrationVm.Load(_manualRegistrationModel);
            }
            else
            {
                GothicArchTracerAutoRegistrationVm.Load(_autoRegistrationModel);
                GothicArchTracerManualRegistrationVm.Unload();
            }
        }

        private void LoadProstheticPlaneRegister()
        {
            _ProstheticPlaneRegistrationDeviceModel = ProstheticPlaneRegistrationDeviceService.LoadModel(Jaw, IProstheticPlaneRegistrationDeviceService.ProstheticPlaneRegistrationDeviceMode.BiteForkRegistration);
            ProstheticPlaneRegistrationDeviceService.AddModelToViewer(_ProstheticPlaneRegistrationDeviceModel, Scene, Jaw);
            if (GothicArchTracerAutoRegistrationVm != null)
                GothicArchTracerAutoRegistrationVm.ProstheticPlaneRegistrationDeviceModel = _ProstheticPlaneRegistrationDeviceModel;
        }

        private void UnloadProstheticPlaneRegister()
        {
            ProstheticPlaneRegistrationDeviceService.UnloadModel(_ProstheticPlaneRegistrationDeviceModel);
        }

        private void LoadGothicArchTracer()
        {
            GothicArchTracerVisualizationService.AddModelToViewer(_autoRegistrationModel?.GothicArchTracerModel, Scene, Jaw, true);
        }

        private void UnloadGothicArchTracer()
        {
            GothicArchTracerVisualizationService.RemoveModelFromViewer(_autoRegistrationModel?.GothicArchTracerModel, Scene, Jaw);
        }

        private void InitVisibility()
        {
            Jaw.AllParts.ForEach(p => p.Visible = false);
            Jaw.AllPartsOfType(ToothPartType.ProstheticGothicArchTracerParts).ForEach(p => p.Visible = true);
        }
        private void InitUseVertexColoring()
        {
            // Vertex coloring is only switched off for tracer parts when the config flag is set;
            // nothing here switches it back on.
            if (GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationDoNotUseVertexColoringByDefault)
                Jaw.AllPartsOfType(ToothPartType.ProstheticGothicArchTracerParts).ForEach(p => p.UseVertexColoring = false);
        }

        internal void UndoRedoActionSuccess(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            // The selection mode is reset only when the manual panel is collapsed, i.e. while the
            // auto child is the active one.
            GothicArchTracerAutoRegistrationVm?.UndoRedoActionSuccess(sender, undo_otherwise_redo, !IsManualRegistrationExpended);
        }
    }
}
