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
