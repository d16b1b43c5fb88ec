namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalGUIHelper;
    using DentalHelperLib;
    using DentalProcessors;
    /// <summary>
    /// Interaction logic for MergePartsProcessorControl.xaml
    /// </summary>
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
#if false // Another version of UpdatePartialFrameworkAndDesignOverdentureButton; the copy in MergePartsProcessorControl.xaml.cs, whose caller reads its result, is built.
        /// <summary>
        /// Sets the visibility of both buttons and returns the step to preselect, or null to leave
        /// the step unchanged. When no tooth uses the partial framework reconstruction type,
        /// neither button is touched and null is returned.
        /// </summary>
        public static NextStepOption? UpdatePartialFrameworkAndDesignOverdentureButton(IProcessorControl ctrl, ImageAndTextRadioButton btnPartialFrameworkStart, ImageAndTextRadioButton btnDesignOverdentureNow)
        {
            Jaw jaw = ctrl.GetJaw();
            bool partialFrameworkModeAny = jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework);

            NextStepOption? ret = null;

            if (partialFrameworkModeAny)
            {
                // A merged framework part already exists in the jaw.
                bool mergedMergedPartDetected = jaw.AllPartsOfTypes((ToothPartTypeCollection)ToothPartType.PartialFrameworkMerge).Count > 0;
                bool importedMergedPartDetected = false;

                if (partialFrameworkModeAny)
                {
                    if (ApplicationSettings.PartialFrameworkImportAutomatically)
                    {
                        // Import checks run before asking whether a part can be imported, so the
                        // answer reflects the current files. A null answer counts as "not
                        // importable".
                        ctrl.AutoImporterTriggerChecks();
                        importedMergedPartDetected = AutoImporter.ToothPartCanBeImportedForToothAny(jaw.Teeth, ToothPartType.PartialFrameworkMerge) ?? false;
                    }
                    // The hint only appears when an import is possible but nothing has been merged
                    // yet.
                    if (!mergedMergedPartDetected && importedMergedPartDetected)
                    {
                        SolverenNotification.Show("PartialFrameworkImportFilePossibilityDetected.Description", "PartialFrameworkImportFilePossibilityDetected.Title", MessageBoxImage.Information);
                    }
                }

                if (ApplicationSettings.PartialFrameworkExePathExists)
                {
                    if (jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
                    {
                        btnPartialFrameworkStart.Visibility = Visibility.Visible;

                        // The external software is suggested only while neither a merged part
                        // exists nor one can be imported.
                        if (!mergedMergedPartDetected && !importedMergedPartDetected)
                        {
                            // Once the external software has been started for this same jaw
                            // instance, it is not suggested again. The jaw is held by a weak
                            // reference and compared by identity, so a reloaded or different jaw
                            // gets the suggestion again.
                            if (ApplicationSettings.PartialFrameworkAllowStartExeDoNotPreselectAgainAfterFirstExecution && _RunPartialCADSoftwareLast != null && _RunPartialCADSoftwareLastJawRef != null && ReferenceEquals(_RunPartialCADSoftwareLastJawRef.Target, ctrl.GetJaw()))
                            {
                                //Do not preselect if it was already started
                            }
                            else if (!(ApplicationSettings.PartialFrameworkMergePartsDoNotSuggestPartialCADAfterOverdentureWorkflow && jaw.OverdentureWorkflowTriggeredByUser == true && jaw.AllPartsOfTypes((ToothPartTypeCollection)ToothPartType.PartialFramework).Count > 0 && jaw.Teeth.Where(t => t[ToothPartType.PartialFramework] != null).All(t => t[ToothPartType.Provisional] != null)))
                            { //do not jump to next step if a merged provisional is already present
                                // This suggestion is skipped when the user already started the
                                // overdenture workflow and every tooth with a framework part also
                                // holds a provisional.
                                ret = NextStepOption.StartPartialFramework;
                            }
                        }
                    }
                    else
                    {
                        btnPartialFrameworkStart.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btnPartialFrameworkStart.Visibility = Visibility.Collapsed;
                }

                //DesignOverdentureButton
                if (ApplicationSettings.PartialFrameworkImportedTriggersVirtualWaxupShowInNextStep || ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture)
                {
                    // Without a merged or importable part, the button shows only when the "always
                    // allow" setting is on.
                    if (mergedMergedPartDetected || importedMergedPartDetected || ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture)
                    {
                        // The overdenture button needs either the full denture module or the
                        // setting that waives it.
                        if (ApplicationSettings.PartialFrameworkVirtualGingivaAllowOverdentureWorkflowWithoutFullDentureModule || DentalProcessorDLL.FullDentureAllowed)
                        {
                            bool overdentureGingivaDesinActive = false;
                            bool overdentureWorkflowActive = false;
                            // Probes three gingiva processors in fixed order: 0 is the wax-up
                            // bottom, 1 the wax-up base, 2 the prosthetic base adaption for merged
                            // teeth. The loop stops at the first one that reports merged gingiva,
                            // so a later probe never clears flags set by an earlier one.
                            for (int i = 0; i < 3; i++)
                            {
                                bool lastPartialFrameworkImportAutomaticallyAllowed = VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed;
                                // The helper flag is static, so it is switched to the import
                                // setting only for these checks and restored in the finally block,
                                // even when a processor throws; without the restore, later virtual
                                // gingiva processors would run with this probe's value.
                                VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed = ApplicationSettings.PartialFrameworkImportAutomatically; //needed to trigger virtual gingiva processors with imported all
                                try
                                {
                                    using (VirtualGingivaProcessor processorCheck = i == 0 ? (VirtualGingivaProcessor)new VirtualWaxUpBottomProcessor
                                    {
                                        // When the helper flag is on, forcing the import makes the
                                        // bottom probe count importable parts even where its own
                                        // automatic import is off; null leaves the processor's
                                        // default behaviour.
                                        PartialFrameworkImportAutomaticallyForce = VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed ? (bool?)true : null, //trigger even with automatision off
                                    }
                                        : i == 1 ? (VirtualGingivaProcessor)new VirtualWaxUpBaseProcessor() :
                                        i == 2 ? (VirtualGingivaProcessor)new AdaptProstheticBaseForMergedTeethProcessor() :
                                        null)
                                    {
                                        processorCheck.Teeth = jaw.Teeth;
                                        int virtualGingivaTeethMergedGingivaAvailable = 0;
                                        // The ref counter is filled by the processor with the
                                        // number of teeth whose merged gingiva is already
                                        // available; it starts at 0 for every probe.
                                        List<Tooth> teethVirtualGingiva = processorCheck.GetApplicableTeeth(processorCheck.Teeth, ref virtualGingivaTeethMergedGingivaAvailable); //returns matching virtual gingiva or base
                                        

                                        if (teethVirtualGingiva != null && teethVirtualGingiva.Count > 0)
                                        {
                                            // Merged gingiva exists, so no later probe can add
                                            // anything and the loop ends here.
                                            if (virtualGingivaTeethMergedGingivaAvailable > 0)
                                            {
                                                // With the "always allow overdenture" setting on and
                                                // no merged or importable part, only the button is
                                                // offered; the virtual gingiva step is not
                                                // preselected.
                                                if (!ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture || mergedMergedPartDetected || importedMergedPartDetected)
                                                {
                                                    overdentureGingivaDesinActive = true;
                                                    overdentureWorkflowActive = true;
                                                }
                                                else if (teethVirtualGingiva.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
                                                {
                                                    overdentureWorkflowActive = true;
                                                }

                                                break;
                                            }
                                            else
                                            {
                                                // Only the first probe, the bottom wax-up, can act
                                                // on an importable merged part that is not merged
                                                // yet; that alone is enough to preselect the gingiva
                                                // step.
                                                if (i == 0 && !mergedMergedPartDetected)
                                                {
                                                    if (importedMergedPartDetected)
                                                    {
                                                        overdentureGingivaDesinActive = true;
                                                        overdentureWorkflowActive = true;
                                                        break;
                                                    }
                                                }

                                                // Without merged gingiva the button is still
                                                // offered, but the next step stays unchanged.
                                                if (mergedMergedPartDetected || importedMergedPartDetected)
                                                {
                                                    overdentureWorkflowActive = true;
                                                }
                                                else if (teethVirtualGingiva.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
                                                {
                                                    overdentureWorkflowActive = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing probe is reported and the loop moves on to the
                                    // next processor, so one broken check does not hide the button
                                    // for the others.
                                    ErrorReporting.HandleException(ex);
                                }
                                finally
                                {
                                    VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed = lastPartialFrameworkImportAutomaticallyAllowed;
                                }
                            }
                            // The gingiva design flag implies the workflow flag, but both are
                            // tested so that either one shows the button. Only the design flag
                            // changes the suggested step.
                            if (overdentureGingivaDesinActive || overdentureWorkflowActive)
                            {
                                btnDesignOverdentureNow.Visibility = Visibility.Visible;
                                if (overdentureGingivaDesinActive)
                                {
                                    // This overrides a StartPartialFramework suggestion set above,
                                    // so the gingiva step wins when both apply.
                                    ret = NextStepOption.VirtualGingiva;
                                }
                            }
                            else
                            {
                                btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
                }
            }

            return ret;
        }

#endif
        /// <summary>
        /// Starts the overdenture design. Returns false when there is no control or jaw, or when
        /// the user cancels a prompt, and true otherwise. Deletions are backed up for undo before a
        /// part is removed.
        /// </summary>
        public static bool? ExecuteOverdentureButton(IProcessorControl ctrl)
        {
            if (ctrl == null || ctrl.GetJaw() == null)
            {
                return false;
            }

            // The flag has to be set before the next processor is created, because that processor
            // reads it during construction.
            ctrl.GetJaw().OverdentureWorkflowTriggeredByUser = true; //must set it before create processor
            ctrl.NextProcessorOverride = typeof(VirtualWaxUpBottomProcessor);

            if (ApplicationSettings.PartialFrameworkAskToDeleteMergePonticsWhenBridgesArePlannedOnOverdentureButton)
            {
                var mergedPonticsConnectingToRemove = new List<ToothPart>();
                bool askedUserForHints = false;
                foreach (Tooth t in ctrl.GetJaw().Teeth)
                {
                    if (t.ReconstructionType == ReconstructionType.PartialFramework)
                    {
                        foreach (ToothPart p in t.GetPartsOfTypes((ToothPartTypeCollection)ToothPartType.PartialFrameworkMergedPontic))
                        {
                            if (!mergedPonticsConnectingToRemove.Contains(p))
                            {
                                // A merged pontic is a candidate when the "always ask" setting is
                                // on, or when the tooth has no framework but connects to a
                                // reconstructed neighbour.
                                if (ApplicationSettings.PartialFrameworkAskToDeleteMergePonticsOnOverdentureButtonAlways || (t[ToothPartType.Framework] == null && (t.ConnectToDistalNeighborWhichIsReconstruction || t.ConnectToMesialNeighborWhichIsReconstruction)))
                                {
                                    PartialFrameworkBridgeConnectorWizardMode partialFrameworkBridgeConnectorWizardMode = t.GetConstructionParamAsEnum(ConstructionParam.PartialFrameworkBridgeConnectorWizardMode, PartialFrameworkBridgeConnectorWizardMode.none);
                                    
                                    // "none" on the tooth falls back to the application default
                                    // mode.
                                    if (partialFrameworkBridgeConnectorWizardMode == PartialFrameworkBridgeConnectorWizardMode.none)
                                    {
                                        partialFrameworkBridgeConnectorWizardMode = (PartialFrameworkBridgeConnectorWizardMode)ApplicationSettings.PartialFrameworkReconstructionTypeBridgeConnectorWizardModeDefault;
                                    }

                                    // Pontics in TooThin mode are kept and never offered for
                                    // removal.
                                    if ((int)partialFrameworkBridgeConnectorWizardMode != (int)PartialFrameworkBridgeConnectorWizardMode.TooThin) 
                                    {
                                        // When the pontic was freeform edited or the tooth has a
                                        // provisional, the user must be asked even if the
                                        // don't-ask setting is on, because deleting it would lose
                                        // that work.
                                        if (p.GetProcessorsUsed(typeof(FreeformMergedProcessor)) || t[ToothPartType.Provisional] != null)
                                        {
                                            askedUserForHints = true;
                                        }

                                        mergedPonticsConnectingToRemove.Add(p);
                                    }
                                }
                            }
                        }
                    }
                }

                // The result is the index of the chosen button: 0 yes, 1 no, 2 cancel. A negative
                // value means the box was closed, which is treated like cancel. When no reason to
                // ask exists and the don't-ask setting is on, the code skips the box and acts as
                // if the user chose yes. Choosing "no" keeps the parts and still continues into
                // the overdenture step.
                int result = !askedUserForHints && ApplicationSettings.PartialFrameworkAskToDeleteMergePonticsWhenBridgesArePlannedOnOverdentureButtonDontAskWithoutReason ? 0 : MultiMessageBox.Show("DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedPontics", Window.GetWindow(ctrl), new[] { "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedPontics.Yes", "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedPontics.No", "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedPontics.Cancel" });
                if (result < 0 || result == 2)
                {
                    return false;
                }
                else if (result == 0)
                {
                    // The prompt can appear even when the list is empty; then "yes" removes
                    // nothing.
                    foreach (var p in mergedPonticsConnectingToRemove)
                    {
                        foreach (var tooth in p.Teeth)
                        {
                            // A backup is stored for every tooth the part spans, so one undo
                            // restores a multi-tooth pontic.
                            ctrl.Processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(tooth, p, false);
                        }

                        ErrorReporting.AddSessionEvent("DesignOverdentureNowDeleteMergedPontic(PartName=" + p.Name + ", AskedUser=" + askedUserForHints + ")");

                        var sourcePartTypesWanted = ToothPartTypeCollection.ReducedParts
                            .Join(ToothPartTypeCollection.AnatomicParts)
                            .Join(ToothPartTypeCollection.ConnectingParts);

                        foreach (var mergedPart in p.MergedPartSourceToothParts)
                        {
                            // Only source parts that have geometry and are reduced, anatomic or
                            // connecting types are shown again. Their previous hidden state is
                            // saved first, so undo can hide them again.
                            if (mergedPart != null && ((ViewerObject)mergedPart).TriangleCount > 0 && sourcePartTypesWanted.Contains(mergedPart.PartType))
                            {
                                ctrl.SaveVisibilityFlag(mergedPart, false);
                                ((ViewerObject)mergedPart).Visible = true;
                            }
                        }

                        p.RemovePart();

                        // Messages share one consolidation key, so several deletions merge into
                        // one notification instead of stacking.
                        SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("DentalProcessors.MergeParstsProcessor.DesignOverdentureNowDeletedMergedPartNotification", ((ViewerObject)p).Name), "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowDeletedMergedPartNotification.Title", MessageBoxImage.Information, "DesignOverdentureNowDeletedMergedPartNotification", SolverenNotification.ConsolidationMode.LastMessageHuman);
                    }
                }
            }

            if (ApplicationSettings.PartialFrameworkAskToDeleteMergedBridgeWithoutAdaptedGingivaOnOverdentureButton)
            { //for backwards compatibility to provisionals without merging sources (not sure if that is still a thing)
                bool askedUserForPotentialProvisionalHints = false;
                var mergedBridgesToRemove = new List<ToothPart>();
                foreach (Tooth t in ctrl.GetJaw().Teeth)
                {
                    if (t.ReconstructionType == ReconstructionType.PartialFramework)
                    {
                        foreach (ToothPart p in t.GetPartsOfTypes(ToothPartTypeCollection.MergedBridgesOrWaxups))
                        {
                            // Bridges on teeth that hold a provisional are never collected.
                            // Collecting only teeth without one keeps merged provisionals.
                            if (!mergedBridgesToRemove.Contains(p) && t[ToothPartType.Provisional] == null)
                            {
                                if (p.GetProcessorsUsed(typeof(FreeformMergedProcessor)) || t[ToothPartType.Provisional] != null)
                                {
                                    askedUserForPotentialProvisionalHints = true;
                                }

                                mergedBridgesToRemove.Add(p);
                            }
                        }
                    }
                }

                // Unlike the pontic prompt, this one is skipped when nothing was collected.
                if (mergedBridgesToRemove.Count > 0)
                {
                    int result = !askedUserForPotentialProvisionalHints && ApplicationSettings.PartialFrameworkAskToDeleteMergedBridgeWithoutAdaptedGingivaOnOverdentureButtonDontAskWithoutReason ? 0 : MultiMessageBox.Show("DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedBridges", Window.GetWindow(ctrl), new[] { "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedBridges.Yes", "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedBridges.No", "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowAskToDeleteMergedBridges.Cancel" });
                    if (result < 0 || result == 2)
                    {
                        return false;
                    }
                    else if (result == 0)
                    {
                        foreach (var p in mergedBridgesToRemove)
                        {
                            foreach (var tooth in p.Teeth)
                            {
                                ctrl.Processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(tooth, p, false);
                            }

                            ErrorReporting.AddSessionEvent("DesignOverdentureNowDeleteMergedBridge(PartName=" + p.Name + ", AskedUser=" + askedUserForPotentialProvisionalHints + ")");

                            var sourcePartTypesWanted = ToothPartTypeCollection.ReducedParts
                                .Join(ToothPartTypeCollection.AnatomicParts)
                                .Join(ToothPartTypeCollection.ConnectingParts);

                            foreach (var mergedPart in p.MergedPartSourceToothParts)
                            {
                                if (mergedPart != null && ((ViewerObject)mergedPart).TriangleCount > 0 && sourcePartTypesWanted.Contains(mergedPart.PartType))
                                {
                                    ctrl.SaveVisibilityFlag(mergedPart, false);
                                    ((ViewerObject)mergedPart).Visible = true;
                                }
                            }

                            // Here the notification is shown before the part is removed, so the
                            // part's name is read while it still exists.
                            SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("DentalProcessors.MergeParstsProcessor.DesignOverdentureNowDeletedMergedPartNotification", ((ViewerObject)p).Name), "DentalProcessors.MergeParstsProcessor.DesignOverdentureNowDeletedMergedPartNotification.Title", MessageBoxImage.Information, "DesignOverdentureNowDeletedMergedPartNotification", SolverenNotification.ConsolidationMode.LastMessageHuman);
                            p.RemovePart();
                        }
                    }
                }
            }

            return true;
        }
    }
}
