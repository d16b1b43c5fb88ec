using DentalData;
using DentalData.Config;
using DentalHelperLib;
using System;
using System.Linq;
using System.Threading.Tasks;
namespace DentalProcessorControls.Ortho {
    /// <summary>
    /// Defines the <see cref="OrthoFreeformRestorativeToothProcessorControl" />
    /// </summary>
    public class OrthoFreeformRestorativeToothProcessorControl : FreeformProcessorControl {
        /// <summary>
        /// Defines the m_processor.
        /// </summary>
        DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor m_processor;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrthoFreeformRestorativeToothProcessorControl"/> class.
        /// </summary>
        public OrthoFreeformRestorativeToothProcessorControl() {
        }

        /// <summary>
        /// Gets or sets the Processor.
        /// </summary>
        public override IProcessor Processor {
            get {
                return m_processor;
            }
            set {
                // A processor of any other type throws on this cast. Null passes through, which
                // Dispose relies on. Both fields are set so they stay in sync.
                m_processor = (DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor)value;
                base.Processor = m_processor;
            }
        }

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override String Title {
            get {
                return base.Title;
            }
        }

        /// <summary>
        /// Prepares the control for display.
        /// </summary>
        public override void PrepareControlAction() {
            base.PrepareControlAction();
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // The null check makes repeated disposal a no-op. Assigning null goes through the
            // setter and clears the base processor too.
            if (Processor != null) {
                base.Dispose(disposing);
                Processor = null;
            }
        }

        /// <summary>
        /// Rejects the tooth processing.
        /// </summary>
        /// <returns>True if processing is rejected; otherwise, false.</returns>
        public override bool Reject() {
            var b = base.Reject();
            if (!b) {
                return false;
            }
            return b;
        }

        /// <summary>
        /// Accepts the tooth processing with additional Ortho logic (e.g. selecting the next processor).
        /// </summary>
        /// <returns>True if processing is accepted; otherwise, false.</returns>
        public override async Task<bool> AcceptAsync() {
            var b = await base.AcceptAsync();
            if (!b) {
                return false;
            }

            // The next step is chosen only in ortho mode inside the wizard. Otherwise
            // NextProcessorOverride is left unchanged.
            if (ApplicationSettings.SolverenOrthoMode && IsInsideWizard) {
                if (m_processor is DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor) {
                    // A setting of 1 enables the gingiva step here but not the wax-up step below,
                    // which needs 2 or more.
                    if (ApplicationSettings.SolverenOrthoModeShowOrthoGingivaDesignAfterFreeformOrthoRestoratives >= 1) {
                        // Requires at least one tooth with an aligner path prep. With no teeth,
                        // nothing is overridden.
                        if (m_processor.ApplicableTeeth.Any(x => x[ToothPartType.AlignerPathPrep] != null)) {
                            // The processor is created only to ask which teeth apply, and the
                            // using block disposes it.
                            using (var tmpProc = new DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor()) {
                                tmpProc.Teeth = GetJaw().Teeth;
                                // A null result counts as no applicable teeth, so the override is
                                // not set.
                                if (tmpProc.GetApplicableTeeth(GetJaw().Teeth)?.Count > 0) {
                                    NextProcessorOverride = typeof(DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor);
                                }
                            }
                        }
                    }
                } else if (m_processor != null) {
                    if (ApplicationSettings.SolverenOrthoModeShowOrthoGingivaDesignAfterFreeformOrthoRestoratives >= 2) {
                        if (m_processor.ApplicableTeeth.Any(x => x[ToothPartType.MainPrep] != null)) {
                            using (var hProc = new DentalProcessors.FreeformVirtualWaxUpBaseProcessor()) {
                                hProc.Teeth = GetJaw().Teeth;
                                if (hProc.GetApplicableTeeth(GetJaw().Teeth)?.Count > 0) {
                                    NextProcessorOverride = typeof(DentalProcessors.FreeformVirtualWaxUpBaseProcessor);
                                }
                            }
                        }
                    }
                }
            }
            // Acceptance still succeeds when no next processor was chosen.
            return b;
        }
    }
}
