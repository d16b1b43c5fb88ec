using DentalConfig;
using DentalData;
using DentalHelperLib;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DentalProcessorControls.Ortho {
    /// <summary>
    /// Defines the <see cref="OrthoCorrectPlacementProcessorControl" />
    /// </summary>
    public class OrthoCorrectPlacementProcessorControl : CorrectPlacementProcessorControlNew {

        /// <summary>
        /// Initializes a new instance of the <see cref="OrthoCorrectPlacementProcessorControl"/> class.
        /// </summary>
        public OrthoCorrectPlacementProcessorControl() {
        }

        /// <summary>
        /// Gets the Title
        /// </summary>
        public override String Title {
            get {
               return ConfigBase.Translation["DentalProcessors.OrthoCorrectPlacementProcessor.Title"];
            }
        }
        /// <summary>
        /// The PrepareControlAction
        /// </summary>
        public override void PrepareControlAction() {
            // Only Cancel stops the control. The exception ends it without an error, and base
            // preparation never runs.
            if (SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("DentalProcessors.OrthoCorrectPlacementProcessor.UseQuestion", ToothList.ToothNumbersForDisplay(Processor.ApplicableTeeth, true)), Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel) {
                throw new StopProcessorControlWithoutErrorException();
            }
            base.PrepareControlAction();

            // Runs after base preparation, so the moved-teeth notice appears only once the control
            // is set up.
            OrthoVirtualSetupViewModel.ShowMovedTeethNotification(Processor.ApplicableTeeth, Title, "");
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // The null check makes a second Dispose do nothing. Processor is cleared only after
            // base disposal has used it.
            if (Processor != null) {
                base.Dispose(disposing);
                Processor = null;
            }
        }

        /// <summary>
        /// The Reject
        /// </summary>
        public override bool Reject() {
            var b = base.Reject();
            // The notice is shown whether or not the base reject succeeded.
            OrthoVirtualSetupViewModel.ShowMovedTeethNotification(Processor.ApplicableTeeth, Title, "");
            return b;
        }

        public override async Task<bool> AcceptAsync() {
            var b = await base.AcceptAsync();
            // A failed accept returns before the notice, so it appears only on success.
            if (!b) {
                return false;
            }
            OrthoVirtualSetupViewModel.ShowMovedTeethNotification(Processor.ApplicableTeeth, Title, "");
            return b;
        }

    }
}
