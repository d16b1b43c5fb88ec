/*
 * Wraps a restorative-tooth placement processor in a wizard control. PrepareControlAction stores
 * an undo backup, saves the visibility of input parts and, for the
 * OrthoRestorativesCorrectPlacementProcessor variant, may create ortho restorative plan parts. It
 * stops the control quietly when no teeth apply or the user cancels. Reject relies on the saved
 * visibility flags and on restosCreated from that step. AcceptAsync tags the modified teeth, then
 * in SolverenOrthoMode inside a wizard probes throwaway processors to set NextProcessorOverride: a
 * freeform step first, and gingiva design only if no freeform step applied.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// Placement step for restorative teeth. When SolverenOrthoMode is on inside a wizard, accepting
    /// picks the next step: freeform shaping first, and gingiva design only when no freeform step
    /// was chosen.
    /// </summary>
    public class OrthoRestorativesCorrectPlacementProcessorControl : CorrectPlacementProcessorControlNew
    {
        private OrthoRestorativesCorrectInitialToothPlacementProcessor m_processor;
        /// <summary>
        /// Filled by PrepareControlAction only for the placement variant; Reject checks that it is
        /// non-empty before refreshing treatment plan options.
        /// </summary>
        private System.Collections.Generic.Dictionary<DentalData.ToothPart, DentalData.ToothPart> restosCreated;
        public OrthoRestorativesCorrectPlacementProcessorControl()
        {
        }
        public override string Title
        {
            get
            {
                // A set processor that is not the placement variant gets the initial-placement
                // title; a null processor falls through to the placement title.
                if (this.m_processor != null && !(this.m_processor is OrthoRestorativesCorrectPlacementProcessor)) { return DentalConfig.ConfigBase.Translation["DentalProcessors.OrthoRestorativesCorrectInitialToothPlacementProcessor.Title"]; }
                return DentalConfig.ConfigBase.Translation["DentalProcessors.OrthoRestorativesCorrectPlacementProcessor.Title"];
            }
        }
        public override DentalHelperLib.IProcessor Processor
        {
            get
            {
                return this.m_processor;
            }
            set
            {
                // The cast throws InvalidCastException for any other processor type, while null
                // passes through; base.Processor receives the same instance so both stay in step.
                this.m_processor = (OrthoRestorativesCorrectInitialToothPlacementProcessor)value;
                base.Processor = this.m_processor;
            }
        }
        public override void PrepareControlAction()
        {
            // GetValueOrDefault treats null like false, so only an explicit true skips the backup,
            // visibility save and plan creation and goes straight to the base preparation.
            if (!this.m_processor.ApplicableTeethRequireOrthoRestoratives.GetValueOrDefault())
            {
                try
                {
                    // The backup is taken before any plan parts are created below.
                    this.m_processor.UndoActionStoreBackup();
                    foreach (DentalData.ToothPart toothPart in this.m_processor.GetAllPartsForInput())
                    {
                        // Each input part's visibility is recorded so Reject can put it back
                        // through RestoreVisibilityFlags.
                        base.SaveVisibilityFlag(toothPart);
                    }
                    if (this.m_processor is OrthoRestorativesCorrectPlacementProcessor)
                    {
                        // The owner window is passed for any prompt, and the application setting
                        // decides whether the user is asked first.
                        this.restosCreated = OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(base.GetJaw(), this.m_processor.ApplicableTeeth, true, System.Windows.Window.GetWindow(this), DentalData.Config.ApplicationSettings.OrthoRestorativeCreateOrthoModelsAskUser);
                    }
                    if (this.m_processor == null) { return; }
                    // The flag is only filled when still unset: true for the placement variant,
                    // false otherwise.
                    if (this.m_processor.ApplicableTeethRequireOrthoRestoratives == null) this.m_processor.ApplicableTeethRequireOrthoRestoratives = this.m_processor is OrthoRestorativesCorrectPlacementProcessor;
                    // The applicable-teeth cache is cleared so the count below reflects parts that
                    // may have just been created.
                    this.m_processor.ApplicableTeethFlushCache();
                    // With no applicable teeth, the control ends without an error and
                    // base.PrepareControlAction is never reached.
                    if (this.m_processor.ApplicableTeeth.Count == 0) { throw new DentalHelperLib.StopProcessorControlWithoutErrorException(); }
                }
                catch (DentalBaseDotNet.UserBreakException)
                {
                    // A user cancel during preparation becomes the same silent stop.
                    throw new DentalHelperLib.StopProcessorControlWithoutErrorException();
                }
            }
            base.PrepareControlAction();
        }
        protected override void Dispose(bool disposing)
        {
            // Disposal runs only while a processor is set and then clears it, so a second Dispose
            // call does nothing.
            if (this.Processor != null) { base.Dispose(disposing); this.Processor = null; }
        }

        public override bool Reject()
        {
            var result = base.Reject();
            // The null-conditional calls skip the refresh when there is no jaw or no treatment
            // plan options.
            if (this.restosCreated != null && this.restosCreated.Count > 0) { this.GetJaw()?.TreatmentPlanOptions?.RaisePropertyChanged(); }
            // Visibility is restored whatever the base reject returned.
            this.RestoreVisibilityFlags();
            return result;
        }
        public override async Task<bool> AcceptAsync()
        {
            // If the base accept fails, no teeth are tagged and no next step is chosen.
            if (!await base.AcceptAsync()) { return false; }
            // make sure all modified teeth have correct plac procev
            foreach (var tooth in m_processor.GetAllPartsToModify(true))
            {
                // Both placement processor types are recorded on each modified part.
                tooth.SetProcessorsUsed(typeof(DentalProcessors.CorrectPlacementProcessorNew));
                tooth.SetProcessorsUsed(typeof(DentalProcessors.CorrectPlacementProcessor));
            }
            // start ortho setup or other processors, if required
            if (DentalData.Config.ApplicationSettings.SolverenOrthoMode && this.IsInsideWizard)
            {
                // Keeps the gingiva step below from replacing a freeform step chosen here.
                var freeformProcessorsShown = false;
                // virtual ortho mqe freeform visible
                if (DentalData.Config.ApplicationSettings.SolverenOrthoModeShowFreeformToothAfterOrthoRestorativesCorrectPlacementProcessor)
                {
                    // The placement variant, or any modified part of an ortho plan restorative
                    // model type, selects the alignment freeform step. Otherwise the initial
                    // variant, or parts of a type before adaptation, selects the initial freeform
                    // step.
                    if (this.m_processor is OrthoRestorativesCorrectPlacementProcessor || this.m_processor.GetAllPartsToModify(true).Any(x => DentalData.ToothPartTypeCollection.OrthoPlanRestorativeToothModels.Contains(x.PartType)))
                    {
                        // The processor is created only to test applicability against the jaw's
                        // teeth, and the using block disposes it.
                        using (DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor procOrthoReal = new DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor())
                        {
                            procOrthoReal.Teeth = this.GetJaw().Teeth;
                            // A null list compares as not greater than zero, so the override is
                            // set only when at least one tooth applies.
                            if (procOrthoReal.GetApplicableTeeth(this.GetJaw().Teeth)?.Count > 0) { this.NextProcessorOverride = typeof(DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor); freeformProcessorsShown = true; }
                        }
                    }
                    else if (this.m_processor is DentalProcessors.OrthoRestorativesCorrectInitialToothPlacementProcessor || this.m_processor.GetAllPartsToModify(true).Any(x => DentalData.ToothPartTypeCollection.RestorativeToothModelsBeforeAdaptation.Contains(x.PartType)))
                    {
                        using (DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor procOrthoReal = new DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor())
                        {
                            procOrthoReal.Teeth = this.GetJaw().Teeth;
                            if (procOrthoReal.GetApplicableTeeth(this.GetJaw().Teeth)?.Count > 0) { this.NextProcessorOverride = typeof(DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor); freeformProcessorsShown = true; }
                        }
                    }
                }


                if (!freeformProcessorsShown && DentalData.Config.ApplicationSettings.SolverenOrthoModeShowOrthoGingivaDesignAfterOrthoRestorativesCorrectPlacementProcessor > 0)
                {
                    // && binds before ||. With the setting at 1, only the placement variant
                    // continues. With 2 or more, any applicable tooth with a gingiva dentin wall
                    // also qualifies.
                    if (this.m_processor.ApplicableTeeth.Any(x => x[DentalData.ToothPartType.RestorationGingivaDentinWall] != null) && DentalData.Config.ApplicationSettings.SolverenOrthoModeShowOrthoGingivaDesignAfterOrthoRestorativesCorrectPlacementProcessor > 1 || this.m_processor is OrthoRestorativesCorrectPlacementProcessor)
                    {
                        // Gingiva design is offered only if some applicable tooth has an
                        // OrthoMATVisual part.
                        if (this.m_processor.ApplicableTeeth.Any(x => x[DentalData.ToothPartType.OrthoMATVisual] != null))
                        {
                            using (DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor procOrthoMesh = new DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor())
                            {
                                procOrthoMesh.Teeth = this.GetJaw().Teeth;
                                if (procOrthoMesh.GetApplicableTeeth(this.GetJaw().Teeth)?.Count > 0) { this.NextProcessorOverride = typeof(DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor); }
                            }
                        }
                    }
                }
            }
            // Returns true even when no override was set, leaving NextProcessorOverride unchanged.
            return true;
        }
    }
}
