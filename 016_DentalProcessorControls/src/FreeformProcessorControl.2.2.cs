/*
 * Decides whether the user may leave the freeform processor and, if so, finalizes its work.
 * AcceptProcess runs a series of gates: bridge constraint sampling, attachment state, gingiva and
 * adaptation warnings, premill and prosthetic-tooth trimming choices, surgical guide intersections
 * and remaining minimum-thickness errors. Any gate can return false, which keeps the user in the
 * processor. Once all gates pass, it restores the view, works out whether anything changed, and
 * writes modified parts, construction info, model parts or the scene to disk, depending on
 * processor type and settings. Fields such as changedSomething, the _warned flags and the
 * processor's _ApplyConstraints values carry decisions between these steps and across repeated
 * accept attempts.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace DentalProcessorControls
{
    public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {
        /// <summary>
        /// Returns true only when the accept may complete. Every early return of false leaves the
        /// user in the processor with the scene as it is, so steps before such a return must be
        /// harmless to repeat on the next attempt.
        /// </summary>
        public async Task<bool> AcceptProcess()
        {
            // Collapses the custom expander and clears the adapt-to-disk option before any check
            // runs, so these reset even when a later gate returns false.
            expanderCustom.IsExpanded = false;
            AdaptToDiskCheckBox.IsChecked = false;
            // Bridge constraint sampling applies only to the merged processor, and only when some
            // tooth carries connector constraints linked to the applicable teeth.
            if (m_processor is FreeformMergedProcessor && DentalProcessors.ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count() > 0)
            {
                // b is set when any applicable tooth's constraints include the coronal area, and c
                // is set when any tooth's constraints do not.
                bool b = m_processor.ApplicableTeeth.Any(p => (p.CrownBridgeConstraintsIncludeCoronal));
                bool c = m_processor.ApplicableTeeth.Any(p => !p.CrownBridgeConstraintsIncludeCoronal);
                bool d = DentalData.Config.ApplicationSettings.BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes;
                // The extra connector check runs only when the sampling-always setting is off and
                // neither flag is set. If it fails, the accept stops there.
                if (!d && !c && !b && !CheckMergedMeshesForConnectorConstraints(m_processor.GetAllPartsToModify(true)))
                    return false;

                // These lists collect the viewer objects and spline curves that
                // ShowBridgeSampleError draws for each error, so they can be disposed together
                // after all errors are shown.
                List<ViewerObject> drawnPrimnitives3D = new List<ViewerObject>();
                List<DentalBaseDotNet.SplineCurveDrawingInterface> drawnSplines = new List<DentalBaseDotNet.SplineCurveDrawingInterface>();
                List<KeyValuePair<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>>> errors = new List<KeyValuePair<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>>>();

                foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
                {
                    // Each part to modify adds its own list of bridge-and-error pairs. An empty
                    // result for every part means no dialog is shown.
                    errors.AddRange(MergePartsProcessor.CheckMergedMeshForBridgeConstraints(part));
                }
                if (errors.Count > 0 && m_processor.GetAllPartsToModify(true).Count > 0)
                {
                    foreach (var error in errors)
                    {
                        // Show error(s)
                        if (!ConnectorProcessorControl.ShowBridgeSampleError(error.Key, error.Value, drawnPrimnitives3D, drawnSplines))
                            return false;

                    }
                }
                // Disposing the drawn splines and 3D primitives removes the error markers from the
                // viewer once every error has been shown.
                foreach (SplineCurveDrawingInterface curve in drawnSplines)
                {
                    curve.Dispose();
                }
                foreach (ViewerObject curve in drawnPrimnitives3D)
                {
                    curve.Dispose();
                }
            }
            // Reset tooth selection function if needed
            var selectionBrushCheckBox = Resource<CheckBox>("chkSelectionBrush");
            // The selection brush toggle is looked up as a resource and may be absent, hence the
            // null check before it is cleared.
            if (selectionBrushCheckBox != null)
            {
                selectionBrushCheckBox.IsChecked = false;
            }
            // Covers the case where the attachments tab is open while its worker thread is still
            // busy. The user confirms continuing, and an attachment that is still interactive is
            // replaced first.
            if (tabAttachments != null && tabAttachments.Visibility == Visibility.Visible && tabAttachments.IsSelected && AttachmentThreadIsStillWorking)
            {
                // Warning
                var answer = SolverenMessageBox.Show(ConfigBase.Translation["FreeformAttachmentOperationOngoingQuestion"], this.Title, MessageBoxButton.YesNo);
                if (answer == MessageBoxResult.No) return false;

                if (this.CurrentAttachment != null && this.CurrentAttachment.IsMouseCollider != MouseColliderState.Disabled)
                    attachmentReplaceButton_Click(null, null);
            }
            // Cancels any pending attachment editing on every path that gets this far, whether or
            // not the attachments tab is shown.
            attachmentButtonCancel_Click(null, null);

            if (tabAttachments != null && tabAttachments.Visibility == Visibility.Visible && tabAttachments.IsSelected)
            {
                // If an interactive attachment or a valid text attachment configuration remains,
                // it is applied now instead of being discarded. Accept then returns false so the
                // user can inspect the result and accept again.
                if ((this.CurrentAttachment != null && this.CurrentAttachment.IsMouseCollider != MouseColliderState.Disabled)
                    ||
                    (m_TextAttachmentConfiguratorControl != null && m_TextAttachmentConfiguratorControl.IsValid))
                {
                    this.attachmentNotifyOnSuccess = true;
                    attachmentAddRemove(false);
                    SolverenNotification.Show("FreeformAttachmentWasAppliedPleaseCheck", null, MessageBoxImage.Asterisk, true);
                    return false;
                }
            }
            // The gingiva adaptation question appears only for virtual wax-up processors whose
            // parts include a gingival thimble crown part, when its control is visible and the
            // ask-user setting is above zero.
            if (DentalData.Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser > 0 && m_processor is FreeformVirtualWaxUpBaseProcessor && GingivaAdaptToThimbleCrown.Visibility == Visibility.Visible &&
                m_processor.GetAllPartsToModify(true).Any(p => p.PartType == ToothPartType.GingivalThimbleCrownPart))
            {
                var resMessage = SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation["GingivaAdaptToThimbleCrownQuestion"], Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                // Cancel aborts. Yes and No both go on to set the UI process messages on every
                // part before Yes runs the adaptation.
                if (resMessage == MessageBoxResult.Cancel) return false;
                m_processor.GetAllPartsToModify(true).ForEach(p => p.SetUIProcessMessagesForMods());
                if (resMessage == MessageBoxResult.Yes)
                {
                    // A null result from the adaptation aborts the accept. A non-empty result ends
                    // this attempt only when the stop-after-done setting asks the user to check
                    // the result first.
                    var part = await GingivaAdaptToThimbleCrownRun();
                    if (part == null) return false;
                    else if (part.Count > 0 && DentalData.Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUserStopAfterDone)
                    {
                        SolverenNotification.Show("GingivaAdaptToThimbleCrownDoneCheckNotification", "GingivaAdaptToThimbleCrown", MessageBoxImage.Asterisk, true);
                        return false;
                    }
                }
            }
            // Removes leftover ghost attachments before the adaptation checks and any saving.
            attachmentCleanupGhostAttachments();

            // The adaptation warnings apply only to the exact FreeformProcessor type, not to
            // derived processors, and never in auto-run mode.
            if (!DentalData.Config.ApplicationSettings.AutoRun && m_processor.GetType() == typeof(FreeformProcessor))
            {
                // Despite its name, isMissing stays true only while no warning has been shown. Any
                // warning below clears it, and a cleared flag makes the accept return false.
                bool isMissing = true;

                // Each warning is shown at most once per control, tracked by its _warned field, so
                // a second accept after a warning goes through. Several warnings can fire in one
                // call; the toggle set by the last one stays checked.
                if (IsInsideWizard && !_warnedApproximal && tbApproximal.Visibility == Visibility.Visible && IsApproximalAdaptationMissing() && DentalData.Config.ApplicationSettings.WarnIfApproximalAdaptationMissing && tabItemAdaptation.Visibility == Visibility.Visible)
                {
                    SolverenNotification.Show("AdaptUnadaptedApproximal", true);
                    tabItemAdaptation.IsSelected = true;
                    tbApproximal.IsChecked = true;
                    StartFlashBorderAnimation();
                    _warnedApproximal = true;
                    isMissing = false;
                }
                if (IsInsideWizard && !_warnedOcclusion && tbOcclusion.Visibility == Visibility.Visible && IsOcclusionAdaptationMissing() && tabItemAdaptation.Visibility == Visibility.Visible)
                {
                    SolverenNotification.Show("AdaptUnadaptedOcclusion", true);
                    tabItemAdaptation.IsSelected = true;
                    tbOcclusion.IsChecked = true;
                    StartFlashBorderAnimation();
                    _warnedOcclusion = true;
                    isMissing = false;
                }
                // Because && binds tighter than ||, this reads: pontic adaptation missing, or (the
                // wax-up warning setting is on and wax-up adaptation missing), or
                // mockup/wax-up/hard-cut adaptation missing.
                bool gingiva_is_missing = IsPonticAdaptationMissing()
                    || DentalData.Config.ApplicationSettings.FreeformAdaptWarnIfWaxupUnadapted && IsWaxupAdaptationMissing()
                    || IsMockupWaxupOrHardCutAdaptationMissing();
                if (IsInsideWizard && !_warnedPontic && tbPontic.Visibility == Visibility.Visible)
                {
                    if (gingiva_is_missing && tabItemAdaptation.Parent != null) // let users decide if they want to accept unadapted gingiva (tabItemAdaptation.Parent != null)
                    {
                        // Do modal warning
                        SolverenNotification.Show("AdaptUnadaptedGingiva", true);
                        tabItemAdaptation.IsSelected = true;
                        tbPontic.IsChecked = true;
                        StartFlashBorderAnimation();
                        _warnedPontic = true;
                        isMissing = false;
                    }
                }
                if (!isMissing) return false;
            }
            // For every part it drops the passive deformation data, replays mesh-changed events to
            // reset the surface area measurement, and refreshes the preform visualization.
            using (new HourGlassHolder())
            {
                foreach (ToothPart part in Processor.GetAllPartsToModify(true))
                {
                    part.FreeformDestroyPassiveDeformationInformation(false);//we don't need the passive deformation information anymore
                    part.ProcessMeshChangedEvents(true); //for resetting the surface area measurement
                    UpdatePreformVisualuzationIfPossible(part);
                }
            }

            // The backup synchronizer wraps all trimming decisions below, so changes they trigger
            // are captured for undo.
            using (new HourGlassHolder())
            using (BackupUpcomingChangesSynchronizer(true))
            {
                // Initialize ProstheticBase trimming data
                m_processor._ApplyConstraintsForPremills = null;
                // Both constraint decisions are reset on every accept. A null value means no
                // answer yet, so the first qualifying tooth below triggers a fresh question.
                m_processor._ApplyConstraintsForProstheticTeeth = null;

                // Premill trimming is considered only when at least one of the three collider or
                // maximum-height settings is enabled.
                if (DentalData.Config.ApplicationSettings.PremillAbutmentsUseCollidersDuringFreeform ||
                    DentalData.Config.ApplicationSettings.FreeformUseAbutmentImplantTransitionCollider ||
                    DentalData.Config.ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeight) // first, discuss if we want to apply auto trimming at all, do checks if dataImplant and collider data are present
                {
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                    {
                        var prosthesis = m_processor.GetPartToModify(tooth);
                        // Teeth that already have a processed premill part are skipped, as are
                        // teeth without a part to modify.
                        if (prosthesis != null && tooth[ToothPartType.ProcessedPreMillPart] == null) // we do this just once for the first freeform
                        {
                            if (tooth[ToothPartType.Implant] != null || tooth[ToothPartType.Abutment] != null || DentalData.Config.ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeight) // currently just checks for a premade abutment, not for a scanned one
                            {
                                // The question is asked once per accept. After an answer is
                                // stored, later teeth only receive the min-thickness update marker
                                // when the answer was true. If the read-only check does not return
                                // OK, the value stays null and the next tooth is checked again.
                                if (!m_processor._ApplyConstraintsForPremills.HasValue)// second, check if we already have an answer
                                {
                                    var retVal = FreeformProcessor.ApplyConstraintsForPremanufacturedTooth(tooth, prosthesis, true); // only readonly-check, otherwise we might have interferences with the user-pressets
                                    if (retVal == RetVal.OK)
                                    {
                                        // actually we don't ask about trimming to collider, we just ask if colliders should be applied
                                        if (DentalData.Config.ApplicationSettings.PremillAbutmentsUseCollidersDeformPossible)
                                        {
                                            // OK/Cancel is offered when the transition collider
                                            // setting is on or colliders are not optional.
                                            // Otherwise Yes/No/Cancel lets the user decline. Yes
                                            // or OK stores true and flags the prosthesis for a
                                            // min-thickness update; No stores false.
                                            MessageBoxResult resMessage = SolverenMessageBox.Show(ConfigBase.Translation["PremillAbutmentTrimMeshToContainerQuestion"], ConfigBase.Translation["PremillAbutmentTitle"], DentalData.Config.ApplicationSettings.FreeformUseAbutmentImplantTransitionCollider || (!DentalData.Config.ApplicationSettings.PremillAbutmentsUseCollidersDuringFreeformOptional) ? MessageBoxButton.OKCancel : MessageBoxButton.YesNoCancel);
                                            if (resMessage == MessageBoxResult.Cancel)
                                                return false;
                                            else if (resMessage == MessageBoxResult.Yes || resMessage == MessageBoxResult.OK)
                                            {
                                                m_processor._ApplyConstraintsForPremills = true;
                                                prosthesis.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                                            }
                                            else
                                                m_processor._ApplyConstraintsForPremills = false;
                                        }
                                        else
                                        {
                                            // When colliders cannot deform the mesh, the user can
                                            // only acknowledge manual trimming or cancel.
                                            // Acknowledging stores false, so no automatic trimming
                                            // happens.
                                            MessageBoxResult resMessage = SolverenMessageBox.Show(ConfigBase.Translation["PremillAbutmentTrimMeshToContainerManuallyQuestion"], ConfigBase.Translation["PremillAbutmentTitle"], MessageBoxButton.OKCancel);
                                            if (resMessage == MessageBoxResult.Cancel)
                                                return false;

                                            m_processor._ApplyConstraintsForPremills = false;
                                        }
                                    }
                                }
                                else if (m_processor._ApplyConstraintsForPremills.Value)
                                {
                                    prosthesis.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                                }
                            }
                        }
                    }
                }

                // The auto-trim setting is nullable: true trims without asking, null asks the
                // user, and false skips prosthetic-tooth trimming entirely and leaves the
                // dictionary null.
                if (DentalData.Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim != false)
                {
                    m_processor._ApplyConstraintsForProstheticTeeth = new Dictionary<Tooth, bool?>();

                    List<DentalData.Tooth> prostheticTeethTrimmingApplicableTeeth = new List<Tooth>();
                    foreach (var tooth in m_processor.ApplicableTeeth)
                    {
                        var prosthesis = m_processor.GetPartToModify(tooth);
                        // Only prosthetic-tooth parts on teeth that also have a prosthetic base
                        // qualify for trimming.
                        if (prosthesis != null && prosthesis.PartType == ToothPartType.ProstheticTooth && tooth[ToothPartType.ProstheticBase] != null)
                        {
                            // A null answer from the library-model check counts as requiring the
                            // shape. Qualifying teeth start with false in the dictionary until
                            // their preparation succeeds and a decision is made.
                            if (ProstheticToothSet.RequireEnforceShapeToProstheticToothLibraryModel(prosthesis) ?? true)
                            {
                                Trace.WriteLine("FreeformProstheticTooth preparing check for trimming for tooth " + tooth.ToothNumber);
                                prostheticTeethTrimmingApplicableTeeth.Add(tooth);
                                m_processor._ApplyConstraintsForProstheticTeeth[tooth] = false;
                            }
                            else
                            {
                                Trace.WriteLine("FreeformProstheticTooth ignoring check for trimming for tooth " + tooth.ToothNumber);
                            }
                        }
                    }
                    if (prostheticTeethTrimmingApplicableTeeth.Count > 0)
                    {
                        // Each qualifying tooth is paired with the result of its trimming
                        // preparation. A null collection skips the rest, and only pairs with
                        // SuccessfulRun are used for the question and the decision.
                        var rs = prostheticTeethTrimmingApplicableTeeth.RunFunctionOnObjectsPairedResult((p) => p.PrepareProstheticTrimming(true, m_processor as FreeformProcessor));
                        if (rs != null)
                        {
                            var results = rs.Where(p => p.Value.SuccessfulRun).ToList();
                            var trimTeethList = results.Select(p => p.Key).ToList();
                            if (results.Count > 0)
                            {
                                var additionalMode = DentalData.Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim;
                                // A null setting means the user decides here. The question lists
                                // the tooth numbers of the successfully prepared teeth only.
                                if (DentalData.Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrim == null)
                                {
                                    if (DentalData.Config.ApplicationSettings.TotalProsthesisProstheticToothFreeformAutoTrimAllowNoAsAnswer)
                                    {
                                        string title = ConfigBase.Translation["FreeformProstheticToothAskTrimmingQuestion.Title"];
                                        var message = ConfigBase.Translation.StringFormat("FreeformProstheticToothAskTrimmingQuestion", ToothList.ToothNumbersForDisplay(trimTeethList));

                                        var answer = MultiMessageBox.Show(title, message, Window.GetWindow(this), System.Windows.MessageBoxImage.Warning,
                                            new string[] { "FreeformProstheticToothAskTrimmingQuestion.Yes", "FreeformProstheticToothAskTrimmingQuestion.No", "FreeformProstheticToothAskTrimmingQuestion.Cancel" });

                                        // Buttons map to indices 0 = Yes, 1 = No, 2 = Cancel. Any
                                        // index outside 0..1 aborts the accept.
                                        if (answer < 0 || answer >= 2)
                                            return false;

                                        if (answer == 0)
                                            additionalMode = true;
                                        else if (answer == 1)
                                            additionalMode = false;
                                    }
                                    else
                                    {
                                        string title = ConfigBase.Translation["FreeformProstheticToothAskTrimmingQuestion.Title"];
                                        var message = ConfigBase.Translation.StringFormat("FreeformProstheticToothAskTrimmingQuestion", ToothList.ToothNumbersForDisplay(trimTeethList));

                                        var answer = MultiMessageBox.Show(title, message, Window.GetWindow(this), System.Windows.MessageBoxImage.Warning,
                                            new string[] { "FreeformProstheticToothAskTrimmingQuestion.Yes", "FreeformProstheticToothAskTrimmingQuestion.Cancel" });

                                        // Without the No option, only index 0 (Yes) continues, and
                                        // anything else aborts. So in this mode the user can
                                        // either trim or stay.
                                        if (answer < 0 || answer >= 1)
                                            return false;

                                        if (answer == 0)
                                            additionalMode = true;
                                    }
                                }
                                foreach (var result in results)
                                {
                                    var tooth = result.Key;
                                    var error = result.Value;

                                    var prosthesis = m_processor.GetPartToModify(tooth);

                                    // When trimming is chosen, positions are refreshed here unless
                                    // the processor will update the part during its finalization
                                    // anyway.
                                    if (additionalMode.Value)
                                    {
                                        if (!m_processor.DoesPartRequireFreeformFinalizationUpdate(prosthesis))
                                            prosthesis.RefreshPositions();
                                    }

                                    // The final decision is stored per tooth. Teeth whose
                                    // preparation failed keep the false entered earlier.
                                    m_processor._ApplyConstraintsForProstheticTeeth[tooth] = additionalMode.Value;
                                }
                            }

                        }
                    }
                }
            }

            // One timestamp stamps all parts of this accept. The thickness check below compares
            // the assure-thickness timestamp with this value to find parts checked during this
            // same accept.
            long currentTimeValue = DentalBaseNatives.GetCurrentTimeValue();
            using (new HourGlassHolder())
            {
                foreach (var part in ((IProcessor)m_processor).GetAllPartsToModify(true))
                {
                    part.SetMeshData_Int64("FreeformProcessorLastAcceptTimeStamp", currentTimeValue);
                }
            }

            // Surgical guide processors get two intersection checks, against the clearance and
            // against implant bars. Both run through callFuncAsync under an hourglass, and in each
            // case the user may choose to stay.
            if (IsSurgicalGuideFreeformProcessorBase)
            {
                var proc = m_processor as SurgicalGuideFreeformProcessorBase;
                bool isIntersecting = false;
                using (new HourGlassHolder())
                {
                    isIntersecting = await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        return ImplantPlanningHelper.CheckIfFreeformedGuideIntersectedWithClearance(Jaw);
                    });
                }

                if (isIntersecting)
                {
                    if (!ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenFreeformedGuideAndClearance())
                        // User chose to remain in free form processor
                        return false;
                }
                bool isIntersectingWithBars = false;
                List<DentalData.ToothPart> collidingToothParts = null;
                using (new HourGlassHolder())
                {
                    isIntersectingWithBars = await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        // collidingToothParts is filled by the check and passed to the question,
                        // so the dialog can name the parts involved.
                        return ImplantPlanningHelper.CheckIfFreeformedGuideIntersectedWithImplantBars(m_editedjaw, false, out collidingToothParts,true);
                    });
                }
                if (isIntersectingWithBars)
                {
                    if (!ImplantPlanningHelper.AskHowToProceedInCaseOfIntersectionBetweenSurgicalGuidePartsAndImplants(collidingToothParts, true))
                        // User chose to remain in free form processor
                        return false;
                }


                // The missing-adaptation warning for merged surgical guides is shown once.
                // WasAdaptToModel is set even though no adaptation ran, so the next accept passes
                // this gate.
                if (this.IsInsideWizard && tabItemAdaptation.Visibility == Visibility.Visible && !proc.WasAdaptToModel && IsMergedSurgicalGuideAdaptationMissing())
                {
                    SolverenNotification.Show(ConfigBase.Translation["DentalProcessorControls.SurgicalGuideFreeformMergedProcessor.NoAdaptionToModel.Message"], ConfigBase.Translation["DentalProcessorControls.SurgicalGuideFreeformMergedProcessor.NoAdaptionToModel.Title"], MessageBoxImage.Exclamation,true);
                    tabItemAdaptation.IsSelected = true;
                    StartFlashBorderAnimation();
                    proc.WasAdaptToModel = true;
                    return false;
                }
            }
            using (new HourGlassHolder())
            {
                // Ghost copies of spline curves on pontic, gingival margin and inter-prosthetic
                // connector parts are removed. The file of the ghost part is deleted first, then
                // the object is disposed.
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    foreach (var part in this.Jaw.AllParts)
                    {
                        if (part.PartType == ToothPartType.Pontic || part.PartType == ToothPartType.GingivalMargin || part.PartType==ToothPartType.InterProstheticConnector)
                        { 
                            var marker = part.GetGhostCopyForSplineCurves();
                            if (marker != null) 
                            { 
                                part.Jaw.DeleteFileOfPart(marker); 
                                marker.Dispose(); 
                            } 
                        }
                    }
                });
            }
            // Show one dialog box if not automode and check if the thickness acceptable otherwise show error dialog
            if (DentalData.Config.ApplicationSettings.MinThicknessShowWarningOnRemainingError)
            {
                // Collects a message per part whose assure-thickness timestamp matches this accept
                // and whose remaining violation exceeds the threshold. The messages are joined
                // line by line into totalMsg.
                var WarnIfPartsWithTooThinAreas = new List<ToothPart>();
                string totalMsg = "";

                using (new HourGlassHolder())
                {
                    foreach (var part in ((IProcessor)m_processor).GetAllPartsToModify(true))
                    {
                        var t = part.GetMeshData_Int64("FreeformProcessorLastAssureThicknessAcceptTimeStamp");
                        // A part without the timestamp reads as 0, which never equals the current
                        // time value, so such parts are skipped.
                        if (t.GetValueOrDefault(0) == currentTimeValue)
                        {
                            var message = MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(part);
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                totalMsg = totalMsg + message + Environment.NewLine;
                                WarnIfPartsWithTooThinAreas.Add(part);
                            }

                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(totalMsg))
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("RemainingMinThicknessViolationOccured: " + totalMsg);

                    // In auto-run with crash reporting, a remaining violation is thrown as a
                    // processor exception instead of being shown.
                    if (DentalData.Config.ApplicationSettings.AutoRun && DentalData.Config.ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports)
                    {
                        throw new ToothProcessorException("RemainingMinThicknessViolationOccured: " + totalMsg, true);
                    }

                    // The hard block needs its setting on, and it applies to merged processors or,
                    // with the second setting, to normal freeform too. A hard block offers only OK
                    // and still aborts the accept.
                    bool isHardBlock = (DentalData.Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlock && (DentalData.Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlockEvenInNormalFreeform || m_processor is FreeformMergedProcessor));
                    var resMessage = SolverenMessageBox.Show(totalMsg, ConfigBase.Translation["RemainingMinThicknessViolationOccured"], isHardBlock ? MessageBoxButton.OK : MessageBoxButton.OKCancel, isHardBlock ? MessageBoxImage.Stop : MessageBoxImage.Warning);
                    // On abort, affected parts are flagged for a min-thickness update and feature
                    // labels are refreshed, so the next attempt works on current data.
                    if ((resMessage == MessageBoxResult.Cancel) || (isHardBlock))
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("AssureMinimumThicknessRemaingErrorIgnored(" + totalMsg.Replace(Environment.NewLine, "") + ")");
                        // mark parts for update
                        foreach (var p in WarnIfPartsWithTooThinAreas)
                            p.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                        m_processor.UpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired();

                        return false;

                    }
                }
            }

            if (m_processor is FreeformMergedProcessor)
            {
                bool additionalAction1;

                // show cost analysis / blank adaption info
                var resShowNext = ShowProductionBlankProcessorControlIfRequired(out additionalAction1);
                // A null result from the production blank step counts as continue, and only an
                // explicit false aborts. A requested follow-up sets ProductionBlankProcessor as
                // the next processor unless another override already exists.
                if (!(resShowNext ?? true))
                    return false;
                if (additionalAction1 && NextProcessorOverride == null)
                    NextProcessorOverride = typeof(ProductionBlankProcessor);
            }

            // Go back to the main 3D window
            RestoreTransparencyAndMouseColliderFlag();
            // Transparency, mouse collider and visibility flags are restored before the change
            // state is evaluated and parts are saved.
            RestoreVisibilityFlags();

            changedSomethingUpdate();

            // Pending min-thickness updates from earlier steps count as a change, so the saving
            // paths below run even without edits in this session.
            if (needMinThicknessUpdateFromPreviousSteps)
                changedSomething = true;

            // we do this before saving, so renderings / postp and the FLs can benefit from it
            List<ToothPart> overpresspartsafter = new List<ToothPart>();
            // tryToSavePartMarkers decides whether the part-saving path applies at all. Other
            // processors use the scan-data or model saving branches further down.
            var tryToSavePartMarkers = IsFreeformMergedProcessorOrFreeformProcessorThatWritesPartsOnDiscOnAccept;
            using (new HourGlassHolder())
            {
                if (this.Processor is FreeformMergedProcessor && this.changedSomething)
                {
                    // A null list from the overpress question aborts the accept. Otherwise the
                    // returned parts are saved later with the others, and changedSomething is
                    // forced on.
                    List<ToothPart> overpressparts3 = OverPressProcessorControl.AskToUpdateOverpressQuestion(m_processor, true, false); /* (popup, viewersync, update=false) */
                    if (overpressparts3 == null)
                        return false;
                    overpresspartsafter.AddRange(overpressparts3);
                    changedSomething = true;
                }

                // the merging might have been repeated, ro react on custom adjustments, e.g. claw closing doing FreeformMergedSurgicalGuideProcessor
                if (this.Processor is FreeformMergedProcessor && this.changedSomething)
                {
                    var proc = this.Processor as FreeformMergedProcessor;
                    // Parts updated by a repeated merge during finalization are added to the later
                    // save list, skipping any that are already in it.
                    var repeatedmergemodifications = proc.AdditionalMergedPartsThatWereUpdatedInFinalizeAction;
                    if (repeatedmergemodifications != null && repeatedmergemodifications.Count > 0)
                    {
                        foreach (var item in repeatedmergemodifications)
                        {
                            if (!overpresspartsafter.Contains(item))
                                overpresspartsafter.Add(item);
                        }
                    }
                }
            }

            // sceneAutoSaved keeps the generic auto-save at the end from saving the scene a second
            // time.
            bool sceneAutoSaved = false;

            // is it a geometric change?
            if (tryToSavePartMarkers && changedSomething)
            {
                using (JawMovementLock blockJawMovement = new JawMovementLock()) // to fix an issue with an initial wrong PMP location when teeth crown &bridge processor is accepted and afterwards the singlefreeform processor is started (but see issue 2333)
                {

                    List<ToothPart> modifiedSavedParts = new List<ToothPart>();

                    // Parts are saved only if their file name is defined and not an
                    // output-disabled marker, or if they are prosthetic teeth that need a resave
                    // on accept.
                    foreach (ToothPart part in this.Processor.GetAllPartsToModify(true))
                    {
                        if ((FileNameOfPartIsDefinedAndNotOutputDisabledMarker(part.FileName)) || IsProstheticToothThatRequiresResaveOnAccept(part) == true)
                            modifiedSavedParts.Add(part);
                    }

                    //if the merged processor generated a new prosthetic base add the undo action for the bridge connector prosthetic tooth
                    if (DentalData.Config.ApplicationSettings.TotalProsthesisToothPocketConsiderConnectors && DentalData.Config.ApplicationSettings.TotalProsthesisToothPocketConsiderConnectorsAskAfterFreeformMerged && 
                        m_processor is FreeformMergedProcessor)
                    {
                        var TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors = (Processor.ApplicableTeeth).Where(p => p.MergedPartForTotalProsthesisToothPocketConsiderConnectors != null).ToList();// the bridge teeth list
                        if (TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors.Count > 0)
                        {
                            // Each prosthetic base shared by several bridge teeth appears once.
                            // Undo backups are stored for every tooth of each base before the
                            // embedding runs off the UI thread.
                            var prostheticbases = TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors.Select(p => p.MergedPartForTotalProsthesisToothPocketConsiderConnectors).Distinct().ToList();

                            var resMessage = SolverenMessageBox.Show(ConfigBase.Translation["AdaptToProstheticBaseBridgeConnectorHandlingAskAfterChanges"],this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (resMessage == MessageBoxResult.Yes)
                            {
                                using (new HourGlassHolder())
                                {
                                    foreach (var prostheticbase in prostheticbases)
                                    {
                                        foreach (var tooth in prostheticbase.Teeth)
                                        {
                                            this.m_processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(tooth, prostheticbase);
                                        }
                                    }
                                    await AsyncAwaitHelper.callFuncAsync(() =>
                                    {
                                        foreach (var prostheticbase in prostheticbases)
                                        {
                                            prostheticbase.AssureEmbeddingForProstheticToothIfNecessary();
                                        }
                                    });
                                }
                            }
                        }

                    }
                    // Overpress and re-merged parts pass the same file-name filter and are added
                    // only if they are not already listed.
                    foreach (ToothPart optionalpart in overpresspartsafter)
                    {
                        if (!modifiedSavedParts.Contains(optionalpart))
                        {
                            if ((FileNameOfPartIsDefinedAndNotOutputDisabledMarker(optionalpart.FileName)) || IsProstheticToothThatRequiresResaveOnAccept(optionalpart) == true)
                                modifiedSavedParts.Add(optionalpart);
                        }
                    }

                    if (DentalData.Config.ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist)
                    {
                        // With this setting, prosthetic bases that lack manufacturing data are
                        // never written.
                        modifiedSavedParts.RemoveAll((p) => (p.PartType == ToothPartType.ProstheticBase && p[ToothPartType.ManufaturingData] == null));
                    }

                    // The validator checks parts in the save list and, when the setting above is
                    // on, every prosthetic base. Errors are shown directly, and with the
                    // forbid-save setting any error skips all writing in this branch.
                    SelectToothPartFunctor func = new SelectToothPartFunctor((p, b) => modifiedSavedParts.Contains(p) || (DentalData.Config.ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist == true && p.PartType == ToothPartType.ProstheticBase));
                    var resAbutmentLimitCheck = AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(m_processor.ApplicableTeeth, func, Title);

                    bool abutmentDesignLimitsForbidSave = resAbutmentLimitCheck.Count > 0 && DentalData.Config.ApplicationSettings.AbutmentDesignLimitsForbidsSaveInFreeformMerged;

                    if (!abutmentDesignLimitsForbidSave)
                    {
                        string message = IProcessorControl.SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(modifiedSavedParts, "SaveModifiedPartsAgain");
                        bool hasWrittenRealParts = false;
                        // Saving happens if any of these holds: auto-run benchmark, a stored
                        // main-window answer of true, a surgical guide, or no main window.
                        // Otherwise the user is asked, but only when the stored answer is null. A
                        // stored false falls through to marking parts as pending.
                        if (modifiedSavedParts.Count > 0 && !Viewer.CustomerDisableOutputWriting &&
                            ((DentalData.Config.ApplicationSettings.AutoRun && DentalData.Config.ApplicationSettings.AutoRunBenchmark) ||
                            this.GetDentalCADWindow()?.DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == true ||
                            IsSurgicalGuideFreeformProcessorBase ||
                            this.GetDentalCADWindow() == null ||
                            (this.GetDentalCADWindow().DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == null &&
                            SolverenMessageBox.Show(message, ConfigBase.Translation["Save"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)) /* user might already have expot options, so ask again */)
                        {
                            // Sets the project directory as current and checks write access before
                            // any part is written.
                            GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess(true);
                            string badfiles = "";
                            foreach (var part in modifiedSavedParts)
                            {
                                // A stored nesting-production marker is reset to -1 because the
                                // part content is about to change.
                                var mods = part.GetMeshData_Int("NestingProductionProcessorProduced");
                                if (mods.HasValue)
                                    part.SetMeshData_Int("NestingProductionProcessorProduced", -1); // reset this
                                // we don't want sculture dependent rounding here
                                if (part.SaveToFileForProduction(part.SaveFileName) != RetVal.OK)
                                {
                                    part.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);

                                    badfiles = badfiles + part.SaveFileName + Environment.NewLine;
                                    continue;
                                }
                                else
                                {
                                    part.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 0);
                                    if (part.PartType != ToothPartType.Connector)
                                        hasWrittenRealParts = true;
                                }
                            }
                            if (!string.IsNullOrEmpty(badfiles))
                                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + badfiles);

                            if (DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && NestingQueueProcessor.UseNestingQueue())
                            {
                                try
                                {
                                    // Enqueue failures are reported to error handling but do not
                                    // stop the accept.
                                    NestingQueueProcessor.Enqueue(modifiedSavedParts, DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);
                                }
                                catch (Exception e)
                                {
                                    DentalConfig.ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", e));
                                }
                            }
                        }
                        else
                        {
                            // only remind the user that we have non-saved data
                            if (modifiedSavedParts.Count > 0)
                            {
                                foreach (ToothPart part in modifiedSavedParts)
                                {
                                    part.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
                                }
                            }
                        }

                        if (hasWrittenRealParts)
                        {
                            // export exsting, linked prosthetic base / desgn meta parts
                            var prostheticsToDo = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(this.GetJaw(), ConstructionInfoFileWriter.InfoType.Abutments, modifiedSavedParts, false);
                            if (prostheticsToDo != null && prostheticsToDo.Count > 0)
                            {
                                var badfiles = "";
                                foreach (var part in prostheticsToDo)
                                {
                                    // we don't want sculture dependent rounding here
                                    if (part.SaveToFileForProduction(part.SaveFileName) != RetVal.OK)
                                    {
                                        badfiles = badfiles + part.SaveFileName + Environment.NewLine;
                                        continue;
                                    }
                                }
                                if (!string.IsNullOrEmpty(badfiles))
                                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + badfiles);
                            }

                            // output constructioninfo (not production!)
                            if (!ConstructionInfoFileWriter.ExportConstructionInfo(this.GetJaw(), this.m_processor.ConstructionInfoType, this.m_processor.ConstructionInfoFileName))
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + this.m_processor.ConstructionInfoFileName);
                            }

                            if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
                            {
                                // The scene auto-save here marks sceneAutoSaved, so the generic
                                // auto-save at the end is skipped.
                                await AutoSaveSceneToProjectDirForProcessorAsync(false, true);
                                sceneAutoSaved = true;
                            }
                        }
                    }
                }
            }
            // If we made adjustmets to scan data editors for the processed parts, the data must be updated
            else if (Processor is FreeformScanDataProcessor && changedSomething && DentalData.Config.ApplicationSettings.FreeformAndEditScandataResaveToFile)
            {
                // Scan-data freeform saves the edited scan data when enabled. The core parts are
                // passed separately, and only an explicit false aborts.
                bool? doContinueWithprocess = MeshEditProcessorControl.ResaveScanDataEditorIfRequired(Processor.GetAllPartsToModify(true), Title, Processor.GetAllPartsToModify(true).Where(p => p.PartType == ToothPartType.Core).ToList());
                if (!doContinueWithprocess.GetValueOrDefault(true))
                    return false;
            }

            if (m_processor is FreeformVirtualWaxUpBaseProcessor)
            {
                // The gingiva thickness checkbox state becomes the default for later sessions.
                // Margin pockets are tagged with this processor type when the thimble-crown
                // trigger setting is on.
                DentalData.Config.ApplicationSettings.FreeformGingivaVisualizeThicknessPerDefault = GingivaThicknessFreeCheckBox.IsChecked ?? false;
                if (DentalData.Config.ApplicationSettings.ThimbleCrownBottomTriggerFreeformVirtualGingivaAgain)
                {
                    foreach (var tooth in ((FreeformVirtualWaxUpBaseProcessor)m_processor).ApplicableTeeth)
                    {
                        var pocket = tooth[ToothPartType.ProstheticMarginPocket];
                        if (pocket != null)
                            (pocket as DentalBaseDotNet.ViewerObject).SetProcessorsUsed(m_processor.GetType());
                    }
                }

            }

            // Update settings about the surgical guide freeform processor: Did the user select to vizualize the thickness by default?
            if (IsSurgicalGuideFreeformProcessorBase)
            {
                // The visualize-thickness choice is stored as the default. After any change, the
                // existing guide output must be deleted, and refusing aborts the accept.
                DentalData.Config.ApplicationSettings.SurgicalGuideFreeformMergedProcessorVisualizeThicknessByDefault = SurgicalGuideFreeformThicknessCheckBox.IsChecked ?? false;

                if (changedSomething)
                {
                    // Changes were made, so we don't know if the surgical guideaccurency is till ok, so we remove the output to force the user to output again
                    bool succ = SurgicalGuideOutputManager.Instance(GetJaw()).AskUserToDeleteSurgicalGuideOutputData();
                    if (!succ)
                        return false;
                }
            }

            // save the model parts to file
            if (m_processor is FreeformModelProcessor && changedSomething && this.GetDentalCADWindow()?.DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow != false)
            {
                using (new HourGlassHolder())
                using (new JawMovementLock())
                {
                    if (m_processor.GetAllPartsToModify(true).Any(p => p.PartType == ToothPartType.StudyModel))
                        StudyModelHelper.SaveAllModelParts(GetJaw(), IDentalCADWindow);
                    else
                        ModelBuilderHelper.SaveAllModelParts(GetJaw());

                    if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
                    {
                        await AutoSaveSceneToProjectDirForProcessorAsync(false, true);
                        sceneAutoSaved = true;
                    }
                }
            }

            // Catches changes that no earlier branch auto-saved, for example when part saving was
            // skipped.
            if (DentalData.Config.ApplicationSettings.AutoSaveSceneOnImportantSteps == true && changedSomething == true && !sceneAutoSaved)
            {
                await AutoSaveSceneToProjectDirForProcessorAsync(true, true);
            }

            // Reached only after every gate passed and all requested writes were attempted. Save
            // errors were reported but do not block the accept.
            return true;
        }
    }
}
