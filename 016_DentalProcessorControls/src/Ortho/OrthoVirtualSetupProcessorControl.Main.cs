using System.Threading.Tasks;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// The view of the ortho virtual setup: created by the processor factory for the host's OrthoVirtualSetupProcessor, it
    /// hosts the <see cref="OrthoVirtualSetupViewModel"/>, which does the work.
    /// </summary>
    public partial class OrthoVirtualSetupProcessorControl
    {
        private OrthoVirtualSetupViewModel _viewModel;

        public OrthoVirtualSetupProcessorControl()
        {
            InitializeComponent();
        }

        public override async Task PrepareControlActionAsync()
        {
            // Processor is cast directly, so a processor of any other type throws here. The window
            // is cast with "as", so any other window type is passed as null.
            _viewModel = new OrthoVirtualSetupViewModel((OrthoVirtualSetupProcessor)Processor, DentalCADWindow as DentalProcessorControls.DentalCADWindow)
            {
                Title = Title,
                AsyncAwaitHelper = AsyncAwaitHelper,
            };
            // Only ForceInaccessible disables Accept; every other state leaves it enabled.
            _viewModel.OnUpdateAcceptButtonState += (_, state) => AcceptEnabled = state != OrthoVirtualSetupViewModel.AcceptButtonState.ForceInaccessible;
            // The view model is the binding source before its own preparation runs.
            DataContext = _viewModel;
            await _viewModel.PrepareViewModelForAction();
        }

        /// <summary>
        /// Needs PrepareControlActionAsync to have run first, because _viewModel is created only
        /// there.
        /// </summary>
        public override Task<bool> AcceptAsync()
            => _viewModel.AcceptAsyncViewModel(() => AutoSaveSceneToProjectDirForProcessorAsync(false, false, string.Empty));

        public override Task<bool> RejectAsync() => _viewModel.RejectAsync();

        public override bool ImplementsRejectAsync => true;

        public override void Cleanup()
        {
            // _viewModel is still null when Cleanup comes before any preparation.
            _viewModel?.Dispose();
            base.Cleanup();
        }
    }
}
