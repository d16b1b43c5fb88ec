/*
 * Accepts the user's freeform edits through one long sequence of checks, prompts and calculations,
 * in which nearly every step can stop the accept by returning false. The first part validates the
 * current state: antagonist intersections, bridge connector constraints, pending attachments,
 * thimble crown gingiva adaptation and missing adaptations. Before the processor is finalized, the
 * code resets and fills the constraint flags on m_processor (_ApplyConstraintsForPremills,
 * _ApplyConstraintsForProstheticTeeth) and stamps every part with an accept timestamp. It then
 * runs the surgical guide merge checks where they apply, and runs FinalizeAction on a worker
 * through AsyncAwaitHelper. After that it checks for remaining min thickness violations and
 * collects the parts to write, which it saves together with construction info, model parts and
 * scene autosaves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalData.SurgicalGuideData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessorControls.Utility;
using DentalProcessors;
using DentalProcessors.Models.Interface.MinThickness;

namespace DentalProcessorControls
{
    /// <summary>
    /// accepts included freeform deformations and calculates the results of the freeforming (calls FinalizeAction() of internal processor) (which usually includes merging other parts into it)
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
    {
        /// <summary>
        /// Returns true only after every step has passed. A false return stops the accept at that
        /// step, but earlier side effects remain: the expander is collapsed, attachments are
        /// cancelled, passive deformation info is destroyed and, later on, the processor is
        /// finalized. Cancellation during saving throws UserBreakException instead of returning,
        /// and in AutoRun a remaining thickness violation can throw ToothProcessorException.
        /// </summary>
        public async Task<bool> DoAcceptAction()
        {
            // Runs first, so the statistics are closed even when a later prompt aborts the accept.
            MouseInteractionStatisticsFinish();
            
            // With this setting off, the whole antagonist intersection check and its cut prompt
            // are skipped.
            if (Config.ApplicationSettings.MinThicknessAllowSpecialHandling_CheckIntersectionsAfterFreeforming)
            {
                // The view model is loaded lazily and at most once; on repeated accept attempts
                // the Loaded flag keeps the existing model instead of building a new one from the
                // processor's teeth and exception.
                if (!MinThicknessSpecialHandlingViewModel.Loaded)
                {
                    await MinThicknessSpecialHandlingViewModel.LoadAsync(new MinThicknessSpecialHandlingModel(m_processor.ApplicableTeeth, m_processor.ProcessorException, AsyncAwaitHelper, false));
                }
                (bool continueProcess, bool specialHandlingOptionChanged) checkResult = await MinThicknessSpecialHandlingViewModel.CheckAntagonistIntersectionsAndAskUserToCut();
                // The changed special handling option is applied before continueProcess is
                // evaluated, so a change the user made in the dialog takes effect even if the user
                // then chose not to continue.
                if (checkResult.specialHandlingOptionChanged)
                {
                    await HandleMinThicknessSpecialChanged();
                }

                // A false continueProcess means the user stopped at the intersection dialog;
                // nothing below has run yet.
                if (!checkResult.continueProcess)
                {
                    return false;
                }
            }



            // Collapses the custom expander before any further prompt; this stays in effect even
            // if a later step aborts.
            expanderCustom.IsExpanded = false;

            // Approximal neighbor mode goes back to its default whenever adaptation is possible;
            // the null-conditional call skips the reset when no approximal view model exists.
            if (AdjustingOcclusionsViewModel.ApproximalAdaptationPossible)
            {
                AdjustingOcclusionsViewModel.ApproximalViewModel?.ResetApproximalNeighborsModeToDefault();
            }

            // Bridge checks apply only to a merged freeform processor whose teeth are linked to
            // other teeth by connector constraints; Count() enumerates the whole result just to
            // test for any element.
            if (m_processor is FreeformMergedProcessor && ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count() > 0)
            {
                // If the model uses Free insert there is hardly ever an issue with the bridge. So do not bother the user unncessarily
                var modelUsesFreeInsert = m_processor.ApplicableTeeth.Any(t => t.GetPartsOfTypes(ToothPartTypeCollection.VirtualGingivaFreeformableDesignParts).Count > 0);
                // Waxup parts, like free insert (virtual gingiva) parts, exempt the model from the
                // quick connector check below, though not from the sampling check.
                var modelUsesWaxupMaterial = m_processor.ApplicableTeeth.Any(t => t.GetPartsOfTypes(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0);
                // The quick merged-mesh connector check runs only when sampling is not forced by
                // the setting and neither waxup nor free insert parts exist; if it fails, the
                // accept stops. Every path that gets past this point still runs the per-part
                // sampling check that follows.
                if (!Config.ApplicationSettings.BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes && !modelUsesWaxupMaterial && !modelUsesFreeInsert && !CheckMergedMeshesForConnectorConstraints(m_processor.GetAllPartsToModify()))
                {
                    return false;
                }

                // These two lists collect the coordinate systems and polygons that
                // ShowBridgeSampleError creates for display; they are disposed at the end of this
                // block once every sample error has been accepted.
                List<ViewerObject> returnCoordinateSystems = new List<ViewerObject>();
                List<SplineCurveDrawingInterface> returnPolygon = new List<SplineCurveDrawingInterface>();
                var sampleResults = new List<KeyValuePair<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>>>();
                foreach (var p in m_processor.GetAllPartsToModify())
                {
                    // Each part can contribute several results, each pairing a list of bridges
                    // with lengths and the sample errors found for them.
                    sampleResults.AddRange(MergePartsProcessor.CheckMergedMeshForBridgeConstraints(p, this.GetJaw()));
                }
                // Parts are queried again here, so a result list left over while no parts remain
                // does not produce error dialogs.
                if (sampleResults.Count > 0 && m_processor.GetAllPartsToModify().Count > 0)
                {
                    foreach (var sampleResult in sampleResults)
                    {
                        // The user sees each bridge sampling error in turn; a false answer for any
                        // one of them ends the accept before the remaining errors are shown.
                        if (!ConnectorProcessorControl.ShowBridgeSampleError(sampleResult.Key, sampleResult.Value, returnCoordinateSystems, returnPolygon))
                        {
                            return false;
                        }
                    }
                }
                foreach (var r in returnPolygon)
                {
                    r.Dispose();
                }
                foreach (var r in returnCoordinateSystems)
                {
                    r.Dispose();
                }
            }

            // The resource may not exist in this control variant, so the lookup is checked for
            // null before the selection brush is switched off.
            if (Resource<CheckBox>("chkSelectionBrush") != null)
            {
                Resource<CheckBox>("chkSelectionBrush").IsChecked = false;
            }

            // A still-running attachment thread on the visible, selected attachments tab needs
            // confirmation. No stops the accept; Yes goes on and first commits an attachment that
            // is still under mouse collider control.
            if (tabAttachments != null && tabAttachments.Visibility == Visibility.Visible && tabAttachments.IsSelected == true && AttachmentThreadIsStillWorking)
            {
                if (SolverenMessageBox.Show(ConfigBase.Translation["FreeformAttachmentOperationOngoingQuestion"], Title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
                if (CurrentAttachment != null && CurrentAttachment.IsMouseCollider != MouseColliderState.NONE)
                {
                    // The click handler is called directly with null sender and arguments to
                    // replace the attachment as if the button had been pressed.
                    attachmentReplaceButton_Click(null, null);
                }

            }
            //always cancel attachments
            attachmentButtonCancel_Click(null, null);
            // The cancel above was called on every path. If the attachments tab is still active
            // with an attachment under the mouse collider, or with a valid text attachment outside
            // preview mode, that attachment is applied instead and the accept stops so the user
            // can check the result.
            if (tabAttachments != null && tabAttachments.Visibility == Visibility.Visible && tabAttachments.IsSelected == true &&
                ((CurrentAttachment != null && CurrentAttachment.IsMouseCollider != MouseColliderState.NONE) ||
                 (m_TextAttachmentConfiguratorControl != null && m_TextAttachmentConfiguratorControl.IsValid && !m_TextAttachmentConfiguratorControl.PreviewMode)))
            {

                // Set before attachmentAddRemove so that the add operation reports its success to
                // the user.
                attachmentNotifyOnSuccess = true;
                attachmentAddRemove(false);

                // The accept returns false right after this notification, so a second accept is
                // needed once the applied attachment has been checked.
                SolverenNotification.Show("FreeformAttachmentWasAppliedPleaseCheck", null, MessageBoxImage.Information);
                return false;
            }

            // Mesh data missing counts as -1. With ThimbleCrownAdaptGingivaAskUser = 1 the
            // threshold is -1, so only parts never asked (-1) trigger the question. With a value
            // of 2 or more the threshold is 0, so parts already marked 0 are asked again. A value
            // of 0 or below disables the question.
            if (Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser > 0 && m_processor is FreeformVirtualWaxUpBaseProcessor && GingivaAdaptToThimbleCrown.Visibility == Visibility.Visible && m_processor.GetAllPartsToModify().Any(tp => tp.GetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone").GetValueOrDefault(-1) <= (Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser <= 1 ? -1 : 0)))
            {
                // The three answers differ: Cancel stops without marking the parts, No marks them
                // and continues, and Yes marks them and runs the gingiva adaptation.
                var answer = SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation["GingivaAdaptToThimbleCrownQuestion"], Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel)
                {
                    return false;
                }
                // Setting the marker to 0 for both Yes and No is what makes a setting of 1 ask
                // just once per part, as traced in the condition above.
                m_processor.GetAllPartsToModify().ForEach(tp => tp.SetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone", 0));
                if (answer == MessageBoxResult.Yes)
                {
                    // A null list means the adaptation did not complete, and the accept stops.
                    var parts = await GingivaAdaptToThimbleCrownRun();
                    if (parts == null)
                    {
                        return false;
                    }

                    // When parts were adapted and the setting asks to stop afterwards, the user is
                    // told to check the adapted gingiva and must accept again.
                    if (parts.Count > 0 && Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUserStopAfterDone)
                    {
                        SolverenNotification.Show("GingivaAdaptToThimbleCrownDoneCheckNotification", "GingivaAdaptToThimbleCrown", MessageBoxImage.Information);
                        return false;
                    }
                }
            }

            // The blockout visualizer and ghost attachments are cleared before the
            // missing-adaptation warning and the finalization that follow.
            DisposeBlockoutVisualizer();
            attachmentCleanupGhostAttachments();
            
            // A false result from the missing adaptations warning means the user chose not to
            // proceed.
            if(!WarnForMissingAdaptationsIfNecessary())
                return false;

            // For each part to modify, passive deformation data is destroyed before the pending
            // mesh changed events are processed, and the preform visualization is then refreshed
            // from the updated mesh.
            using (HourGlassHolder hourGlass = new HourGlassHolder())
            {
                foreach (ToothPart vo in ((ProcessorViewBase)this).Processor.GetAllPartsToModify(true))
                {
                    vo.FreeformDestroyPassiveDeformationInformation();
                    vo.ProcessMeshChangedEvents();
                    UpdatePreformVisualuzationIfPossible(vo);
                }
            }

            // Everything up to the end of the prosthetic tooth trimming runs inside the backup
            // synchronizer, so the trimming applied by ApplyConstraintsForPremanufacturedTooth
            // happens within that backup scope.
            using (HourGlassHolder hourGlass = new HourGlassHolder())
            {
                using (BackupUpcomingChangesSynchronizer ucSync = this.BackupUpcomingChangesSynchronizer())
                {
                    // pre calculations of external parts
                    m_processor._ApplyConstraintsForPremills = null;
                    // Both constraint flags are reset to null on every accept, so answers from an
                    // earlier accept attempt are not reused; a null premill flag means the user
                    // has not been asked yet during this accept.
                    m_processor._ApplyConstraintsForProstheticTeeth = null;
                    // Any one of these three settings enables the premill abutment constraint
                    // pass.
                    if (Config.ApplicationSettings.PremillAbutmentsUseCollidersDuringFreeform ||
                        Config.ApplicationSettings.FreeformUseAbutmentImplantTransitionCollider || 
                        Config.ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeight)
                    {
                        // Only teeth that have a part to modify and no Model part take part in the
                        // premill constraint pass.
                        foreach (Tooth t in m_processor.ApplicableTeeth)
                        {
                            ToothPart vo = m_processor.GetPartToModify(t);
                            if (vo != null && t[ToothPartType.Model] == null)
                            {

                                // A premill constraint applies when the tooth has an over-press
                                // abutment or a supporting preform abutment, or when the setting
                                // restricts abutment height for all teeth.
                                if (t[ToothPartType.AbutmentOverPress] != null ||
                                    t[ToothPartType.AbutmentPreformSupporting] != null ||
                                    Config.ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeight )
                                {
                                    // The question is asked once per accept. Example: teeth A and
                                    // B both qualify; for A the flag is null, the trim succeeds
                                    // and the user answers OK, so the flag becomes true and A is
                                    // marked; for B the flag is already true, so B is marked
                                    // without a new trim or question. If A's trim does not
                                    // succeed, the flag stays null and B gets its own attempt.
                                    if (!m_processor._ApplyConstraintsForPremills.HasValue)
                                    {
                                        if (FreeformProcessor.ApplyConstraintsForPremanufacturedTooth(t, vo) == RetVal.SUCCESS)
                                        {
                                            if (Config.ApplicationSettings.PremillAbutmentsUseCollidersDeformPossible)
                                            {
                                                // OKCancel is shown when the implant transition
                                                // collider is used or the collider use is not
                                                // optional; otherwise YesNoCancel adds No as a way
                                                // to continue without applying the constraints.
                                                var messageBoxResult = SolverenMessageBox.Show(
                                                    ConfigBase.Translation["PremillAbutmentTrimMeshToContainerQuestion"],
                                                    ConfigBase.Translation["PremillAbutmentTitle"], 
                                                    (Config.ApplicationSettings.FreeformUseAbutmentImplantTransitionCollider || !Config.ApplicationSettings.PremillAbutmentsUseCollidersDuringFreeformOptional) ? MessageBoxButton.OKCancel
                                                        : MessageBoxButton.YesNoCancel);
                                                if (messageBoxResult == MessageBoxResult.Cancel)
                                                {
                                                    return false;
                                                }
                                                if (messageBoxResult == MessageBoxResult.Yes ||
                                                    messageBoxResult == MessageBoxResult.OK)
                                                {
                                                    // Yes or OK enables the constraints for this accept
                                                    // and marks the part so its minimum thickness is
                                                    // recalculated.
                                                    m_processor._ApplyConstraintsForPremills = true;
                                                    vo.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);                                                }
                                                else
                                                {
                                                    m_processor._ApplyConstraintsForPremills = false;
                                                }
                                            }
                                            else
                                            {
                                                // When deformation into the container is not
                                                // allowed, the user can only confirm that the mesh
                                                // is to be trimmed manually (the flag becomes false)
                                                // or stop the accept.
                                                if (SolverenMessageBox.Show(ConfigBase.Translation["PremillAbutmentTrimMeshToContainerManuallyQuestion"],
                                                        ConfigBase.Translation["PremillAbutmentTitle"], 
                                                        MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                                {
                                                    return false;
                                                }
                                                m_processor._ApplyConstraintsForPremills = false;
                                            }
                                        }
                                    }
                                    else if (m_processor._ApplyConstraintsForPremills.Value)
                                    {
                                        // A premill answer of true from an earlier tooth marks
                                        // every further qualifying tooth for a thickness update;
                                        // an answer of false leaves them unmarked.
                                        vo.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                                    }
                                }
                            }
                        }
                    }

                    // The setting is a nullable bool: null or true enables the prosthetic tooth
                    // trim check, and false skips it entirely, leaving the dictionary null.
                    if (Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim.GetValueOrDefault(true))
                    {
                        // Each prosthetic tooth that needs shape enforcement starts with the entry
                        // false, which stays in place unless a successful trim is confirmed below.
                        m_processor._ApplyConstraintsForProstheticTeeth = new Dictionary<Tooth, bool?>();
                        List<Tooth> prostheticTeeth = new List<Tooth>();
                        
                        foreach (Tooth t in m_processor.ApplicableTeeth)
                        {
                            ToothPart vo = m_processor.GetPartToModify(t);
                            // Only virtual prosthetic tooth parts that have a matching library
                            // model are candidates for trimming.
                            if (vo != null && vo.PartType == ToothPartType.VirtualProstheticTooth)
                            {
                                if (t[ToothPartType.ProstheticToothLibraryModel] != null)
                                {
                                    // A null result from
                                    // RequireEnforceShapeToProstheticToothLibraryModel is treated
                                    // as requiring enforcement.
                                    var requireEnforceShapeToProstheticToothLibraryModel = ProstheticToothSet.RequireEnforceShapeToProstheticToothLibraryModel(vo);
                                    if (requireEnforceShapeToProstheticToothLibraryModel.GetValueOrDefault(true))
                                    {
                                        Trace.WriteLine("FreeformProstheticTooth preparing check for trimming for tooth " + t.ToothNumber);
                                        prostheticTeeth.Add(t);
                                        m_processor._ApplyConstraintsForProstheticTeeth[t] = false;
                                    }
                                    else
                                    {
                                        Trace.WriteLine("FreeformProstheticTooth ignoring check for trimming for tooth " + t.ToothNumber);
                                    }
                                }
                            }
                        }

                        if (prostheticTeeth.Count > 0)
                        {
                            // The trim is run for every collected tooth, and each tooth is paired
                            // with its RetVal; a null result list leaves all dictionary entries at
                            // false.
                            List<KeyValuePair<Tooth, RetVal>> trimResults = DentalHelperLib.IProcessor.RunFunctionOnObjectsPairedResult<Tooth, RetVal>(prostheticTeeth,
                                t => FreeformProcessor.ApplyConstraintsForPremanufacturedTooth(t, m_processor.GetPartToModify(t))
                                );
                            if (trimResults != null)
                            {
                                // Only teeth whose trim returned SUCCESS are reported to the user
                                // and receive a decision.
                                List<KeyValuePair<Tooth, RetVal>> trimToothes = trimResults.Where(s => s.Value == RetVal.SUCCESS).ToList();
                                if (trimToothes.Count > 0)
                                {
                                    string toothNumbersForDisplay = ToothList.ToothNumbersForDisplay(trimToothes.Select(kv => kv.Key).ToList());

                                    bool? apply = null;
                                    // A configured true or false is used directly as the decision
                                    // without a prompt; only a null setting leads to the user
                                    // questions below.
                                    if (Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim != null)
                                    {
                                        apply = Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim;
                                    }
                                    if (apply == null)
                                    {
                                        if (Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrimAllowNoAsAnswer)
                                        {
                                            // The code maps result 0 to Yes and 1 to No; any other
                                            // value, including negative ones and the Cancel index
                                            // 2, ends the accept.
                                            int yesNoCancelResult = MultiMessageBox.Show(ConfigBase.Translation["FreeformProstheticToothAskTrimmingQuestion.Title"], 
                                                ConfigBase.Translation.StringFormat("FreeformProstheticToothAskTrimmingQuestion", toothNumbersForDisplay), Window.GetWindow(this), 
                                                MessageBoxImage.Warning, "FreeformProstheticToothAskTrimmingQuestion.Yes", "FreeformProstheticToothAskTrimmingQuestion.No", "FreeformProstheticToothAskTrimmingQuestion.Cancel");
                                            if (yesNoCancelResult < 0 || yesNoCancelResult >= 2)
                                            {
                                                return false;
                                            }
                                            if (yesNoCancelResult == 0)
                                            {
                                                apply = true;
                                            }
                                            else if (yesNoCancelResult == 1)
                                            {
                                                apply = false;
                                            }
                                        }
                                        else
                                        {
                                            // With No not allowed, only two buttons are shown: 0
                                            // means apply, and any other result ends the accept.
                                            int yesCancelResult = MultiMessageBox.Show(ConfigBase.Translation["FreeformProstheticToothAskTrimmingQuestion.Title"],
                                                ConfigBase.Translation.StringFormat("FreeformProstheticToothAskTrimmingQuestion", toothNumbersForDisplay), Window.GetWindow(this),
                                                MessageBoxImage.Warning, "FreeformProstheticToothAskTrimmingQuestion.Yes", "FreeformProstheticToothAskTrimmingQuestion.Cancel");
                                            if (yesCancelResult < 0 || yesCancelResult >= 1)
                                            {
                                                return false;
                                            }
                                            if (yesCancelResult == 0)
                                            {
                                                apply = true;
                                            }
                                        }
                                    }
                                    // Every path that reaches this loop has set apply, either from
                                    // the setting or from the user's answer, so apply.Value does
                                    // not fail here.
                                    foreach (var t in trimToothes)
                                    {
                                        var tooth = t.Key;
                                        RetVal ret = t.Value;
                                        ToothPart vo = m_processor.GetPartToModify(tooth);
                                        // The refresh is needed only when applying and the
                                        // processor does not yet see the part as needing a
                                        // finalization update.
                                        if (apply.Value && !m_processor.DoesPartRequireFreeformFinalizationUpdate(vo))
                                        {
                                            vo.RefreshPositions(); // make sure requirement is set
                                        }
                                        // The per-tooth decision is stored for every successfully
                                        // trimmed tooth, overwriting the initial false.
                                        m_processor._ApplyConstraintsForProstheticTeeth[tooth] = apply.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // A single native time value is written to all modified parts, so after FinalizeAction
            // the thickness check can tell which parts were processed in this accept.
            long freeformUpdateTimeStamp;
            using (HourGlassHolder hourGlass = new HourGlassHolder())
            {
                freeformUpdateTimeStamp = (long)DentalBaseNatives.GetCurrentTimeValue();
                foreach (var p in m_processor.GetAllPartsToModify())
                {
                    p.SetMeshData_Int64("FreeformProcessorLastAcceptTimeStamp", freeformUpdateTimeStamp);
                }
            }

            // if there is a MergedProcessor it is used for the calculation of the surgical guide
            // so we need to calculate the merge first
            if (this.IsSurgicalGuideFreeformMergedProcessor)
            {
                // The surgical guide merge has to happen before FinalizeAction, so the change
                // state is refreshed and freeforming of protected areas is turned off before the
                // merge checks run.
                SurgicalGuideFreeformMergedProcessor proc = m_processor as SurgicalGuideFreeformMergedProcessor;
                this.changedSomethingUpdate();
                proc.ToggleFreeformingOfProtectedAreas(false);

                bool ret;
                using (HourGlassHolder hourGlass = new HourGlassHolder())
                {
                    // Each of the three merge calls runs on a worker under the hourglass. A true
                    // result is treated as an intersection the user must allow: this first call
                    // covers clearance objects, and the flag is set to true on Proceed, reset to
                    // false when there is no intersection, and the accept stops when the user
                    // declines.
                    ret = await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        return m_processor.FinalizeMergeTemporaryFeatureTeethIfPossible(this.GetJaw(), true);
                    });
                }
                if (ret)
                {
                    if (DentalHelperLib.ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenFreeformedGuideAndClearance())
                    {
                        this.GetJaw().SurgicalGuideData.HasIntersectionsWithClearanceObjectsButUserProceeds = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    this.GetJaw().SurgicalGuideData.HasIntersectionsWithClearanceObjectsButUserProceeds = false;
                }
                using (HourGlassHolder hourGlass = new HourGlassHolder())
                {
                    // The second call, with false, is used for intersections between the
                    // freeformed guide and the bottom, and its result sets or clears the bottom
                    // intersection flag in the same way.
                    ret = await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        return m_processor.FinalizeMergeTemporaryFeatureTeethIfPossible(this.GetJaw(), false);
                    });
                }
                if (ret)
                {
                    if (DentalHelperLib.ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenFreeformedGuideAndBottom())
                    {
                        this.GetJaw().SurgicalGuideData.HasIntersectionsWithBottomAfterFreeformingButUserProceeds = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    this.GetJaw().SurgicalGuideData.HasIntersectionsWithBottomAfterFreeformingButUserProceeds = false;

                }

                // Assigned inside the worker lambda through the out argument; the captured
                // variable holds the colliding parts after the await, and they are passed to the
                // implant collision question.
                List<ToothPart> collidingToothParts = null;
                using (HourGlassHolder hourGlass = new HourGlassHolder())
                {
                    // The third call reports collisions between surgical guide parts and implants;
                    // the colliding parts are listed in the question, and the answer sets or
                    // clears the invasive collision flag.
                    ret = await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        return m_processor.FinalizeMergeTemporaryFeatureTeethIfPossible(this.GetJaw(), false, out collidingToothParts);
                    });
                }
                if (ret)
                {
                    if (DentalHelperLib.ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenSurgicalGuidePartsAndImplants(collidingToothParts, true))
                    {
                        this.GetJaw().SurgicalGuideData.HasCollissionWithInvasivPartsButUserProceeds = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    this.GetJaw().SurgicalGuideData.HasCollissionWithInvasivPartsButUserProceeds = false;
                }

                // check if stackguides intersect with master guides
                var stackedGuidesIntersectingWithMasterGuide = this.GetJaw().SurgicalGuideData.AllSurgicalGuideLayers.Where(sgli => sgli.IsMergedGuideIntersectingWithStackedGuide).ToList();
                // The flag is cleared first and set to true only when the user chooses to proceed.
                // The prompt appears only when two or more layers report an intersection; with a
                // single intersecting layer, the flag stays false without a question.
                this.GetJaw().SurgicalGuideData.HasIntersectionsBetweenStackguideAndMasterGuide = false;
                if (stackedGuidesIntersectingWithMasterGuide.Count >= 2)
                {
                    switch (DentalHelperLib.ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenStackedGuidesAndMasterGuide(stackedGuidesIntersectingWithMasterGuide))
                    {
                        case -1:
                            // shold not occur !!!
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                            break;
                        case 0:
                            // Choice 0 turns on the intersection visualization, requests the
                            // automatic cut and switches to the adaption tab, then stops the
                            // accept so the cut can happen before the next accept.
                            this.surgicalGuideFreeformVisualizeStackedGuideIntersections.IsChecked = true;
                            // invoke automatic cutting of stacked guides !!!
                            this.SurgicalGuideCutIntersectingAreasBetweenStackedGuidesRequested = true;
                            this.tabSurgicalGuideAdaption.IsSelected = true;
                            return false;
                        case 1:
                            // Choice 1 accepts the intersections and records that in the jaw's
                            // surgical guide data.
                            this.GetJaw().SurgicalGuideData.HasIntersectionsBetweenStackguideAndMasterGuide = true;
                            break;
                        default:
                            // should not occur

                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }

                            break;
                    }
                }

                // In a wizard, when adaptation is possible but missing and not yet proposed, the
                // user is steered to the basal adapt mode. Setting WasAdaptToModel means the next
                // accept no longer stops here even if the user does not adapt.
                if (IsInsideWizard && this.AdjustingOcclusionsViewModel.AnyAdaptationPossible && !proc.WasAdaptToModel && this.IsMergedSurgicalGuideAdaptationMissing())
                {
                    // propose user to perform an adaption
                    SolverenNotification.Show(ConfigBase.Translation["DentalProcessorControls.SurgicalGuideFreeformMergedProcessor.NoAdaptionToModel.Message"], ConfigBase.Translation["DentalProcessorControls.SurgicalGuideFreeformMergedProcessor.NoAdaptionToModel.Title"], MessageBoxImage.Warning);
                    this.tabItemFreeform.IsSelected = true;
                    this.btnAdaptMode.IsChecked = true;
                    this.adaptControl.StartFlashBorderAnimationBasal();
                    proc.WasAdaptToModel = true;
                    return false;
                }

                // Existing surgical guide output has to be deleted after changes; if the user
                // refuses, the accept stops.
                if (changedSomething && !DentalHelperLib.SurgicalGuideOutputManager.Instance(this.GetJaw()).AskUserToDeleteSurgicalGuideOutputData())
                {
                    return false;
                }

                // The stacked guide cut request and the chosen cut target are copied into the jaw
                // data here, before FinalizeAction runs.
                this.GetJaw().SurgicalGuideData.CutIntersectingAreasForStackableGuidesDuringFreeForming = this.SurgicalGuideCutIntersectingAreasBetweenStackedGuidesRequested;
                this.GetJaw().SurgicalGuideData.CutTargetForStackableGuideIntersectionsDuringFreeforming = this.SurgicalGuideIntersectingAreasSelectedCutTarget;

                // The current implant planning visualization preset is stored under this
                // processor's name only when saving arrangements is enabled and secondary views
                // are allowed.
                if (ApplicationSettingsProviderImplantPlanning.Instance.SaveImplantPlanningViewUserArrangement
                    && !DentalHelperLib.ImplantPlanningHelper.DisallowOpeningOfSecondaryViews)
                {
                    DentalHelperLib.ImplantPlanningHelper.ImplantPlanningViewUserArrangements.AddArrangementForProcessor(this.Processor.ProcessorName,
                        DentalHelperLib.ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset);
                }

                // The selection change handlers are detached from both guide lists before
                // finalization.
                this.surgicalGuideSelectionFreeform.SelectionChanged -= this.OnSurgicalGuideSelectionChange;
                this.surgicalGuideSelectionAnatomic.SelectionChanged -= this.OnSurgicalGuideSelectionChange;
                proc = null;
            }

            // calculate processor
            using (HourGlassHolder hourGlass = new HourGlassHolder())
            {
                // FinalizeAction computes the freeform result on a worker thread; the await
                // resumes on the control afterwards, and the following checks read the mesh data
                // it wrote.
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    m_processor.FinalizeAction();
                });
            }


            if (Config.ApplicationSettings.MinThicknessShowWarningOnRemainingError)
            {
                // Only parts whose assure-thickness timestamp equals this accept's stamp are
                // checked, so violations stored by earlier accepts are not reported again.
                List<ToothPart> errorParts = new List<ToothPart>();
                string errorMessage = "";
                using (HourGlassHolder hourGlass = new HourGlassHolder())
                {
                    foreach (ToothPart vo in m_processor.GetAllPartsToModify())
                    {
                        var lastUpdate = vo.GetMeshData_Int64("FreeformProcessorLastAssureThicknessAcceptTimeStamp");
                        if (lastUpdate.GetValueOrDefault(0) == freeformUpdateTimeStamp)
                        {
                            var tmpMessage = MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(vo);
                            if (!string.IsNullOrWhiteSpace(tmpMessage))
                            {
                                // Messages from all parts are joined line by line into one dialog
                                // text, and the affected parts are collected for marking.
                                errorMessage += tmpMessage + Environment.NewLine;
                                errorParts.Add(vo);
                            }
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    // Each remaining violation is logged as a session event, and in AutoRun with
                    // crash reporting the same text is thrown as a processor exception instead of
                    // being shown.
                    ErrorReporting.AddSessionEvent($"RemainingMinThicknessViolationOccured: {errorMessage}");
                    if (Config.ApplicationSettings.AutoRun && Config.ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports)
                    {
                        throw new ToothProcessorException($"RemainingMinThicknessViolationOccured: {errorMessage}", true);
                    }

                    // Example: IsHardBlock on and a merged processor gives hardBlock true, so only
                    // OK is shown and the condition below is true whatever the answer, which stops
                    // the accept. Without a hard block the dialog has OK and Cancel, and only
                    // Cancel stops it.
                    bool hardBlock = Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlock
                        && (Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlockEvenInNormalFreeform
                            || m_processor is FreeformMergedProcessor);
                    if (SolverenMessageBox.Show(errorMessage, ConfigBase.Translation["RemainingMinThicknessViolationOccured"],
                            hardBlock ? MessageBoxButton.OK : MessageBoxButton.OKCancel,
                            hardBlock ? MessageBoxImage.Stop : MessageBoxImage.Warning) == MessageBoxResult.Cancel 
                        || hardBlock)
                    {
                        // Stopping here marks the violating parts for a new thickness update and
                        // refreshes the feature labels, so the next accept will process them
                        // again.
                        ErrorReporting.AddSessionEvent($"AssureMinimumThicknessRemaingErrorIgnored({errorMessage.Replace(Environment.NewLine, "")})");
                        foreach (var errorPart in errorParts)
                        {
                            errorPart.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                        }
                        m_processor.UpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired();
                        
                        return false;
                    }
                }
            }

            // For merged processors, a false result from the production blank control stops the
            // accept; null or true continues.
            if (m_processor is FreeformMergedProcessor)
            {
                bool requireAdditionalControl = false;
                bool? showCbr = ShowProductionBlankProcessorControlIfRequired(
                    out requireAdditionalControl);
                if (showCbr == false)
                {
                    return false;
                }
                // A next processor set elsewhere is kept; ProductionBlankProcessor is used only
                // when no override exists yet.
                if (requireAdditionalControl && NextProcessorOverride == null)
                {
                    NextProcessorOverride = typeof(ProductionBlankProcessor);
                }
            }

            //now restore original settings for transparency and MouseCollider
            RestoreTransparencyAndMouseColliderFlag();
            // Visibility, transparency and mouse collider flags are restored before
            // changedSomething is refreshed for the steps that follow.
            RestoreVisibilityFlags();
            changedSomethingUpdate();


            // The OK answer to fit the reduced part is asked only for an anatomic tooth processor
            // with changes; the short-circuit order means no dialog appears without changes.
            if (m_processor is FreeformAnatomicToothProcessor
                && changedSomething
                && SolverenMessageBox.Show(ConfigBase.Translation["FreeformAnatomicToothProcessor.FitReducedPartToAnatomic"],
                    ConfigBase.Translation["DentalProcessors.FreeformAnatomicToothProcessor.Title"],
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The settings backup covers this block, so EnableCancel is in effect only during
                // the fitting run.
                using (new DentalHelperLib.IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
                {
                    ulong startTime = 0;
                    try
                    {
                        // The backup time is read before the run so that, on cancellation, only
                        // changes made after this point trigger an undo.
                        startTime = m_processor.m_UndoRedoControlInformation.CurrentBackupTime();
                        ProcessorAsyncSettings.EnableCancel = true;
                        await AsyncAwaitHelper.callFuncAsync(
                            () =>
                            {
                                DentalHelperLib.IProcessor.RunOnTeeth((m_processor).ApplicableTeeth,
                                    DeformReducedPartToFitIntoAnatomicShape);
                            });
                    }
                    catch (UserBreakException)
                    {
                        if (m_processor != null)
                        {
                            // A user break during fitting is swallowed, and the changes it made
                            // are undone; the accept then continues with the anatomic state from
                            // before the fitting.
                            if (m_processor.m_UndoRedoControlInformation.AnyChangesSince(startTime))
                            {
                                m_processor.UndoAction();
                            }
                        }
                    }
                }
            }

            // A pending thickness update from an earlier step forces the save logic below to run
            // as if the user had changed something.
            if (needMinThicknessUpdateFromPreviousSteps)
            {
                changedSomething = true;
            }

            // Collects merged parts that were changed outside the parts to modify, such as
            // over-press parts and extra parts updated by FinalizeAction, so they are saved as
            // well.
            List<ToothPart> additionalModifiedMergedParts = new List<ToothPart>();

            // Read once here; this value decides whether the full output save block runs.
            var hasAllPossibilitesOpened = IsFreeformMergedProcessorOrFreeformProcessorThatWritesPartsOnDiscOnAccept;

            using (HourGlassHolder hourGlass = new HourGlassHolder())
            {
                if ((m_processor is FreeformMergedProcessor) && changedSomething)
                {
                    // ask user to do overpress first
                    List<ToothPart> overPressParts = OverPressProcessorControl.AskToUpdateOverpressQuestion(m_processor);
                    if (overPressParts == null)
                        return false;
                    else
                        additionalModifiedMergedParts.AddRange(overPressParts);

                    changedSomething = true;

                }

                if ((m_processor is FreeformMergedProcessor) && changedSomething)
                {
                    // Parts that FinalizeAction reports as additionally updated are appended
                    // without duplicates.
                    var additionals = (m_processor as FreeformMergedProcessor).AdditionalMergedPartsThatWereUpdatedInFinalizeAction;
                    if (additionals != null && additionals.Count > 0)
                    {
                        foreach (var p in additionals)
                        {
                            if (!additionalModifiedMergedParts.Contains(p))
                            {
                                additionalModifiedMergedParts.Add(p);
                            }
                        }
                    }
                }
            }

            bool sceneAutoSaved = false;
            List<ToothPart> modifiedSavedParts = new List<ToothPart>();
            // This flag is set only when abutment design-limit errors forbid saving, and in that
            // case the save block is skipped.
            bool needsMinThicknessFileLoad = false;
            // this processor creates the main processing results --> write the complete output to the correct file locations
            if (hasAllPossibilitesOpened && changedSomething)
            {
                // The jaw movement lock is held until the end of this block, through the saves and
                // exports.
                using var jm = new JawMovementLock();
                
                modifiedSavedParts.Clear();
                // A part qualifies for saving when it has a defined file name that is not the
                // output-disabled marker, or when it is a prosthetic tooth that must be saved
                // again on accept.
                foreach (var p in ((ProcessorViewBase)this).Processor.GetAllPartsToModify(true))
                {
                    if (FileNameOfPartIsDefinedAndNotOutputDisabledMarker(p.FileName) || IsProstheticToothThatRequiresResaveOnAccept(p) == true)
                    {
                        modifiedSavedParts.Add(p);
                    }
                }

                if (Config.ApplicationSettings.TotalProsthesisToothPocketConsiderConnectors
                    && Config.ApplicationSettings.TotalProsthesisToothPocketConsiderConnectorsAskAfterFreeformMerged
                    && m_processor is FreeformMergedProcessor) 
                {
                    // Teeth qualify when their candidate information contains a "MergedParts"
                    // entry and their tooth number appears in the setting's list of bridge teeth.
                    var teethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors =
                        ((ProcessorViewBase)this).Processor.ApplicableTeeth
                            .Where(t => t._WELNODOR_TotalProsthesis_AbutmentCandidateInformation != null &&
                                        t._WELNODOR_TotalProsthesis_AbutmentCandidateInformation.ContainsKey("MergedParts")
                                        && Config.ApplicationSettings
                                            .TotalProsthesisToothPocketConsiderConnectorsBridgeMeshInRunningFreeform
                                            .Contains(t.ToothNumber))
                            .ToList();

                    if (teethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors.Count > 0)
                    {
                        // Prosthetic bases shared by several teeth appear once, and bases with no
                        // triangles or with tooth pocket adaptation disabled are removed before
                        // the question.
                        var prostheticbases = teethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors.Select(t => t[ToothPartType.ProstheticBase]).Distinct().ToList();
                        prostheticbases.RemoveAll(ap => ap.TriangleCount == 0 || ap.GetMeshData_Int("ProstheticBaseAdaptToothPocketsDisabled").GetValueOrDefault(0) > 0);

                        if (SolverenMessageBox.Show(ConfigBase.Translation["AdaptToProstheticBaseBridgeConnectorHandlingAskAfterChanges"],
                                Title,     MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            using (HourGlassHolder hourGlass = new HourGlassHolder())
                            {
                                // An undo backup of each base is stored for every tooth it belongs
                                // to before the adjustment changes it.
                                foreach (var ap in prostheticbases)
                                {
                                    foreach (var t in ap.Teeth)
                                    {
                                        m_processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(t, ap);
                                    }
                                }
                                // The connector adjustment and the following border smoothing and
                                // filling run together on one worker call.
                                await AsyncAwaitHelper.callFuncAsync(() =>
                                {
                                    RetVal result = ProstheticBaseAdaptToToothPocketMicroblogging.AdjustToProstheticBaseBridgeConnectors(
                                        prostheticbases, TotalProsthesisToothPocketsProcessor.AdaptToProstheticBaseBridgeConnectorsCompletePocketHandling.RemoveOnlyAllowedTouchingParts, false);
                                    m_processor.SmoothOrFillPartBordersWithWatertightSurface(ProstheticBaseAdaptToToothPocketMicroblogging.OpeningPolyfaceExtensionDataKey,
                                        TotalProsthesisToothPocketHandling.AdaptToToothPocket_AddtionalSampleExclusionPlanesKey,
                                        BorderHandlingSmoothParameterType.AllParameters, BorderHandlingFillParameterType.Default);
                                });
                            }
                        }
                    }
                }

                // Extra merged parts are added with the same qualification rule and without
                // duplicates.
                foreach (var p in additionalModifiedMergedParts)
                {
                    if (!modifiedSavedParts.Contains(p))
                    {
                        if (FileNameOfPartIsDefinedAndNotOutputDisabledMarker(p.FileName) || IsProstheticToothThatRequiresResaveOnAccept(p) == true)
                        {
                            modifiedSavedParts.Add(p);
                        }
                    }
                }
                if (Config.ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist)
                {
                    // With this setting, a prosthetic base is not saved unless its merged metadata
                    // string matches its own part type name.
                    modifiedSavedParts.RemoveAll(tp => tp.PartType == ToothPartType.ProstheticBase && tp.GetMeshData_String("SubObject_TypeString_0") != tp.PartType.ToString());
                }

                // Selects the tooth's part that would qualify for saving but is not in the save
                // list.
                SelectToothPartFunctor selectFunctor = new SelectToothPartFunctor((Tooth t) => t.Parts.FirstOrDefault((ToothPart tp) =>
                {
                    // Parts already in the save list are skipped, so the functor picks the first
                    // part of a tooth that qualifies for saving but is not being saved.
                    if (modifiedSavedParts.Contains(tp))
                        return false;
                    else if (FileNameOfPartIsDefinedAndNotOutputDisabledMarker(tp.FileName) || IsProstheticToothThatRequiresResaveOnAccept(tp) == true)
                        return true;
                    return false;
                }));
                // The design-limit errors are shown directly to the user; the selection functor is
                // used to pick the part that belongs to each tooth.
                var abutmentCandidatesDesignLimitErrors = DentalProcessors.AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(this.Processor.ApplicableTeeth, selectFunctor, this.Title);
                
                if (abutmentCandidatesDesignLimitErrors.Count > 0 && Config.ApplicationSettings.AbutmentDesignLimitsForbidsSaveInFreeformMerged)
                {
                    needsMinThicknessFileLoad = true;
                }

                if (!needsMinThicknessFileLoad)
                {
                    // The question text lists the parts that would be saved.
                    string saveString = IProcessorControl.SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(modifiedSavedParts, "SaveModifiedPartsAgain");
                    var needSaveModelWriteResaveReminderParts = false;
                    // Saving starts enabled when there are parts and the viewer allows output
                    // writing.
                    var saveModifiedParts = modifiedSavedParts.Count > 0 && !Viewer.CustomerDisableOutputWriting;
                    
                    // No question appears during AutoRun benchmarks. If the main window has
                    // already answered true, the save runs without a question. For other controls,
                    // the save runs only when the main window has no answer and the user says Yes,
                    // so an answer of false from the main window cancels it. Surgical guide
                    // controls keep the initial value without a question.
                    if (saveModifiedParts && (!Config.ApplicationSettings.AutoRun || !Config.ApplicationSettings.AutoRunBenchmark))
                    {
                        if (DentalCADWindowExtensionMethods.GetDentalCADWindow(this) != null && DentalCADWindowExtensionMethods.GetDentalCADWindow(this).DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == true)
                        {
                            // Main Window has deceided by itself to save ... do not put message box on top of it!
                        }
                        else if (!IsSurgicalGuideFreeformMergedProcessor && DentalCADWindowExtensionMethods.GetDentalCADWindow(this) != null)
                        {
                            saveModifiedParts = DentalCADWindowExtensionMethods.GetDentalCADWindow(this).DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == null
                                && SolverenMessageBox.Show(saveString, ConfigBase.Translation["Save"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                        }
                    }

                    if (saveModifiedParts)
                    {
                        // Sets the project directory as the current one and checks write access
                        // before any file is written.
                        GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess();

                        var fails = "";
                        foreach (var p in modifiedSavedParts)
                        {
                            //mark all parts which should be skipped in nesting as successfully nested
                            var nestingValue = p.GetMeshData_Int("NestingProductionProcessorProduced");
                            if (nestingValue != null)
                            {
                                p.SetMeshData_Int("NestingProductionProcessorProduced", -1);
                            }
                            
                            // With production saving disabled, nothing is written and each part is
                            // just marked as pending output.
                            if (Config.ApplicationSettings.SaveFileToProductionDisabled)
                            {
                                p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
                            }
                            else
                            {
                                // Each part is saved with its carving outline and freeform data on
                                // a worker thread. On failure, a pending cancellation throws
                                // UserBreakException and ends the remaining saves; otherwise the
                                // part is marked pending and its name is collected for one
                                // combined error message.
                                RetVal r = await AsyncAwaitHelper.callFuncAsync(p.SaveU3miWithCarvingOutlineAndFreeform);
                                if (r != RetVal.SUCCESS)
                                {
                                    if (AsyncAwaitHelper.WatchDog != null && AsyncAwaitHelper.WatchDog.CancellationPending)
                                    {
                                        throw new UserBreakException();
                                    }
                                    p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
                                    fails += p.SaveFileName + Environment.NewLine;
                                }
                                else
                                {
                                    p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 0);
                                    // A successful save of any part other than a calculated
                                    // surgical guide triggers the construction info export below.
                                    if (p.PartType != ToothPartType.CalculatedSurgicalGuide)
                                    {
                                        needSaveModelWriteResaveReminderParts = true;
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(fails))
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + fails);
                        }

                        //Store the parts to the nesting queue if required by the config
                        if (Config.ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && NestingQueueProcessor.UseNestingQueue())
                        {
                            // Failures while enqueueing for nesting are reported and then
                            // swallowed, so they do not stop the accept.
                            try
                            {
                                NestingQueueProcessor.Enqueue(modifiedSavedParts, Config.ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);
                            }
                            catch (Exception exc)
                            {
                                ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", exc));
                            }
                        }
                    }
                    else
                    {
                        // Declining to save leaves every part marked as pending output.
                        foreach (var p in modifiedSavedParts)
                        {
                            p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
                        }
                    }

                    if (needSaveModelWriteResaveReminderParts)
                    {
                        //ALso write the files in construction info, which can be replaced by project backup
                        var additionalParts = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(this.GetJaw(), ConstructionInfoFileWriter.InfoType.ConstructionInfo, modifiedSavedParts);
                        // Parts needed before the construction info export are saved with
                        // SaveU3mi; failures are collected and shown together, and a pending
                        // cancellation throws as above.
                        if (additionalParts != null && additionalParts.Count > 0)
                        {
                            var fails = "";
                            foreach (var p in additionalParts)
                            {
                                RetVal r = await AsyncAwaitHelper.callFuncAsync(p.SaveU3mi);
                                if (r != RetVal.SUCCESS)
                                {
                                    if (AsyncAwaitHelper.WatchDog != null && AsyncAwaitHelper.WatchDog.CancellationPending)
                                    {
                                        throw new UserBreakException();
                                    }
                                    fails += p.SaveFileName + Environment.NewLine;
                                }
                            }
                            if (!string.IsNullOrEmpty(fails))
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + fails);
                            }
                        }

                        // Both info types are exported for the saved parts on a worker thread;
                        // when no file is written, a session event is logged, but the accept goes
                        // on.
                        var writtenConstructionInfoParts = await AsyncAwaitHelper.callFuncAsync(
                            () =>
                            {
                                return ConstructionInfoFileWriter.ExportConstructionInfoFiles(
                                    this.GetJaw(), 
                                    ConstructionInfoFileWriter.InfoType.Both, 
                                    modifiedSavedParts
                                );
                            });
                        if (writtenConstructionInfoParts.Count == 0)
                        {
                            ErrorReporting.AddSessionEvent($"ErrorExportConstructionInfoFilesDidNotWriteAnyFiles(Processor={m_processor?.GetType()})");
                        }

                        // The scene autosave sets sceneAutoSaved, which prevents a second autosave
                        // at the end of the method.
                        if (Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
                        {
                            await AutoSaveSceneToProjectDirForProcessorAsync();
                            
                            sceneAutoSaved = true;
                        }
                    }
                }
                
            }
            else if (m_processor is FreeformScanDataProcessor
                     && changedSomething
                     && Config.ApplicationSettings.FreeformAndEditScandataResaveToFile)
            {
                // All parts are passed to the scan data resave, along with the subset that the
                // undo information reports as changed since the backup; a false result stops the
                // accept.
                var p = ResaveScandataService.ResaveScanDataEditorIfRequired(
                        ((ProcessorViewBase)this).Processor.GetAllPartsToModify(true), Title,
                                                                                        ((ProcessorViewBase)this).Processor.GetAllPartsToModify(true)
                                                                                        .Where(tp => m_processor.m_UndoRedoControlInformation != null &&
                                                                                                    m_processor.m_UndoRedoControlInformation.
                                                                                                        PartChangedSinceBackup(tp) == true).ToList());
                
                if (p == false)
                    return false;
            }


            if (m_processor is FreeformVirtualWaxUpBaseProcessor)
            {
                // The thickness checkbox state is stored as the default for the next wax-up
                // session.
                Config.ApplicationSettings.FreeformGingivaVisualizeThicknessPerDefault = GingivaThicknessFreeCheckBox.IsChecked == true;

                if (Config.ApplicationSettings.ThimbleCrownBottomTriggerFreeformVirtualGingivaAgain)
                {
                    foreach (var t in m_processor.ApplicableTeeth)
                    {
                        // Records this processor type as used on each tooth's virtual model bottom
                        // part, where such a part exists.
                        t[ToothPartType.VirtualModelBottom]?.SetProcessorsUsed(m_processor.GetType());
                    }
                }
            }

            // Refusing to delete surgical guide output after changes resets visibility in both
            // guide selections and stops the accept.
            if (IsSurgicalGuideFreeformMergedProcessor && changedSomething && !DentalHelperLib.SurgicalGuideOutputManager.Instance(this.GetJaw()).AskUserToDeleteSurgicalGuideOutputData())
            {
                this.surgicalGuideSelectionFreeform.ResetAllItemsVisibility();
                this.surgicalGuideSelectionAnatomic.ResetAllItemsVisibility();
                return false;
            }

            if (changedSomething && Config.ApplicationSettings.CloudBackendEnabled)
            {
                // With the cloud backend enabled, changed parts are recorded as user feedback
                // under the "Freeform" tag.
                DentalData.RecordUserFeedback.DoRecordUserFeedbackOfPossiblyModifiedParts(m_processor.GetAllPartsToModify(true), "Freeform");
            }

            if (!Config.ApplicationSettings.SaveToothModelsAutomaticallyForbidden)
            {
                bool cancel = false;
                // The window is looked up on the UI thread before the worker call, because WPF
                // elements can be accessed only from their own dispatcher thread.
                var myWin = Window.GetWindow(this);
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    cancel = !this.SaveToothModelsAutomatically(myWin);
                });
                // A false return from SaveToothModelsAutomatically means the user cancelled, and
                // the accept stops.
                if (cancel)
                {
                    return false;
                }
            }

            // Model parts are saved for model and gingiva mask processors with changes, unless the
            // main window has explicitly answered false to writing data; both a missing window and
            // a null answer allow saving.
            if ((m_processor is FreeformModelProcessor || m_processor is FreeformModelGingivaMaskProcessor) && changedSomething
                && (!(DentalCADWindowExtensionMethods.GetDentalCADWindow(this) != null) || DentalCADWindowExtensionMethods.GetDentalCADWindow(this).DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow != false))
            {

                using (HourGlassHolder hourGlass = new HourGlassHolder())
                {
                    using var jm = new JawMovementLock();
                    // A ModelBaseStructure part selects the study model saver, which also needs
                    // the CAD window; all other models use the model builder saver.
                    if (((ProcessorViewBase)this).Processor.GetAllPartsToModify(true).Any(p => p.PartType == ToothPartType.ModelBaseStructure))
                    {
                        DentalHelperLib.Ortho.StudyModelHelper.SaveAllModelParts(GetJaw(), ((ProcessorViewBase)this).IDentalCADWindow, ((ProcessorViewBase)this).AsyncAwaitHelper.WatchDog);
                    } else
                    {
                        DentalHelperLib.ModelBuilderHelper.SaveAllModelParts(GetJaw(), ((ProcessorViewBase)this).AsyncAwaitHelper.WatchDog);
                    }
                    // Cancellation during model saving is turned into UserBreakException after the
                    // save call returns.
                    if (AsyncAwaitHelper.WatchDog != null && AsyncAwaitHelper.WatchDog.CancellationPending)
                    {
                        throw new UserBreakException();
                    }
                    if (Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
                    {
                        await AutoSaveSceneToProjectDirForProcessorAsync();
                        
                        sceneAutoSaved = true;
                    }
                }
            }
            // A final autosave covers changes when no earlier step in this accept has already
            // autosaved the scene.
            if(Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && changedSomething && !sceneAutoSaved)
            {
                await AutoSaveSceneToProjectDirForProcessorAsync(true);
            }

            // Reaching this point means no check, prompt or save step stopped the accept.
            return true;
        }
    }

}
