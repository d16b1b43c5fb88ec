/*
 * Decides whether accepting a freeform edit must write modified parts to disk, checks connector
 * constraints on merged meshes, raises one-time warnings for missing adaptations, re-runs auto
 * adjustment after a min-thickness change, undoes edits on reject, swaps vertex coloring around
 * scene saves and tears the control down on dispose. The changedSomething flag is shared:
 * changedSomethingUpdate only ever raises it to true, and both the accept check and Reject call
 * that update before reading it. OnSaveSceneStart and OnSaveSceneEnd must bracket a save, because
 * End restores the coloring values that Start stashed in _vertexColoringBackupTmp. The viewer's
 * freeform settings are switched by the passive deformation helpers and reset to defaults in
 * Dispose.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Utility;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.MinThickness;
using DentalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mouse = System.Windows.Input.Mouse;

namespace DentalProcessorControls;

/// <summary>Interaction logic for FreeformProcessorControl.xaml</summary>
public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl,ICanDropFilesToMainWindow,IAllowArticulatorResimulate,ISupportAutoHideViewObstructions,IUserControlRegistrationObserver,ISelfTest
{
    /// <summary>
    /// Tri-state result: null when the user cancels the question, true when modified parts are to
    /// be written, false when nothing needs writing or the user answers No.
    /// </summary>
    public override bool? DoesControlWriteDataToHardDiscOnAccept(bool askUserQuestion)
    {
        // Only a merged processor flagged to write parts on accept, a FreeformModelProcessor or a
        // FreeformModelGingivaMaskProcessor can lead to a write; every other processor, or no
        // processor, yields false.
        if (base.Processor is null || (!IsFreeformMergedProcessorOrFreeformProcessorThatWritesPartsOnDiscOnAccept && base.Processor is not FreeformModelProcessor && base.Processor is not FreeformModelGingivaMaskProcessor))
        {
            return false;
        }

        // Refresh the latch first, because changedSomething is only set here or in earlier calls
        // and never reset to false in this code.
        changedSomethingUpdate();
        if (changedSomething == false)
        {
            return false;
        }

        var partsToSave = new List<ToothPart>();
        foreach (var part in (Processor as IProcessor).GetAllPartsToModify(true))
        {
            // A part qualifies if it has a defined file name that is not the output-disabled
            // marker, or if it is a prosthetic tooth needing a resave; the == true comparison
            // treats a null answer as false.
            var requiresResave = FileNameOfPartIsDefinedAndNotOutputDisabledMarker(part.FileName) || IsProstheticToothThatRequiresResaveOnAccept(part) == true;
            if (requiresResave == false)
            {
                continue;
            }

            partsToSave.Add(part);
        }

        // CustomerDisableOutputWriting suppresses writing even when parts qualify, and the method
        // then returns false.
        if (partsToSave.Count > 0 && Viewer.CustomerDisableOutputWriting == false)
        {
            // Without a question the caller gets true directly, so qualifying parts are always
            // written.
            if (askUserQuestion)
            {
                var result = SolverenMessageBox.Show(IProcessorControl.SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(partsToSave, "SaveModifiedPartsAgain"),
                                                ConfigBase.Translation["Save"],
                                                MessageBoxButton.YesNoCancel,
                                                MessageBoxImage.Question);

                // Cancel maps to null so the caller can stop the accept; otherwise Yes gives true
                // and No gives false.
                if (result == MessageBoxResult.Cancel)
                {
                    return null;
                }
                return result == MessageBoxResult.Yes;
            }
            return true;
        }
        return false;
    }


    #region Connector Thickness

    /// <summary>
    /// Returns true only when every merged mesh passes the bridge constraint check; an empty list
    /// returns true. Each mesh is measured, drawn and validated in turn.
    /// </summary>
    public bool CheckMergedMeshesForConnectorConstraints(List<ToothPart> mergedMeshes)
    {
        var bridges = new List<ConnectorProcessor.BridgeWithLength>();
        // DrawBridgeLengths receives these two lists; everything collected in them is disposed
        // after all meshes are checked, so the drawings last only for this call.
        var viewerObjectsToDisposeList = new List<ViewerObject>();
        var toDisposeList = new List<SplineCurveDrawingInterface>();

        var allValid = true;
        foreach (var mergedMesh in mergedMeshes)
        {
            bridges = ConnectorProcessor.CalculateBridgeLengthsOnMergedMesh(mergedMesh);
            ConnectorProcessorControl.DrawBridgeLengths(GetScene(), bridges, viewerObjectsToDisposeList, toDisposeList);
            // Both connector thickness calculations run on the mesh before
            // FindBridgesWithInvalidConstraints checks it.
            ConnectorPart.CalculateToothToToothConnectorThicknessOnMergedMesh(mergedMesh);
            ConnectorProcessor.CalculateConnectorThicknessOfMergedpart(mergedMesh);
            // The mesh's own teeth are passed; whether the size and arc-length limits act as a
            // hard block comes from ApplicationSettings.
            var valid = ConnectorProcessorControl.FindBridgesWithInvalidConstraints(
                mergedMesh.Teeth, // With merging, all relevant data is stored in the merged mesh in contrast to non-merged case
                bridges,
                true,
                ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock,
                true,
                false);
            // The &= keeps false once any mesh fails, but the loop does not stop, so every mesh is
            // still drawn and checked.
            allValid &= valid;
        }

        foreach (var toDispose in toDisposeList)
        {
            toDispose.Dispose();
        }

        foreach (var viewerObject in viewerObjectsToDisposeList)
        {
            viewerObject.Dispose();
        }
        return allValid;
    }

    #endregion


    #region Init Control

    /// <summary>
    /// Returns true when no warning was shown, so the caller may go on. It returns false once any
    /// notification was opened. Each warning appears at most once per control through its _warned
    /// flag. Settings left null count as enabled unless SolverenOrthoMode is on.
    /// </summary>
    private bool WarnForMissingAdaptationsIfNecessary()
    {
        // Controls other than a plain FreeformProcessor return here, except a
        // FreeformBiteSplintProcessor whose bite-splint warning setting (null meaning
        // !SolverenOrthoMode) is true.
        if (ApplicationSettings.AutoRun || (m_processor.GetType() != typeof(FreeformProcessor) && ((ApplicationSettings.FreeformWarnIfBiteSplintTopAdaptationMissing ?? (!ApplicationSettings.SolverenOrthoMode)) == false || m_processor.GetType() != typeof(FreeformBiteSplintProcessor))) || IsInsideWizard == false || AdjustingOcclusionsViewModel.AnyAdaptationPossible == false)
        {
            // Returning true here means no warning applies: during AutoRun, outside the wizard,
            // when no adaptation is possible, or for processor types other than the two described
            // above.
            return true;
        }

        // Computed once before the checks; it only affects the approximal warning.
        var skipApproximalWarningDueToBridges = ShouldApproximalWarningForBridgesBeSkipped();

        var opened = false;
        // The approximal warning needs: not yet warned, the setting (null counts as
        // !SolverenOrthoMode), adaptation possible, adaptation missing and no bridge skip.
        if (_warnedApproximal == false && (ApplicationSettings.FreeformWarnIfApproximalAdaptationMissing ?? !ApplicationSettings.SolverenOrthoMode) && AdjustingOcclusionsViewModel.ApproximalAdaptationPossible && _adjustingApproximalService.IsApproximalAdaptationMissing() && !skipApproximalWarningDueToBridges)
        {
            DentalGUIHelper.SolverenNotification.Show("AdaptUnadaptedApproximal", true);
            adaptControl.StartFlashBorderAnimationApproximal();
            // The chained assignment sets both the per-call result and the once-per-control flag.
            opened = _warnedApproximal = true;
        }

        if (_warnedOcclusion == false && (ApplicationSettings.FreeformWarnIfStaticOcclusalAdaptationMissing ?? !ApplicationSettings.SolverenOrthoMode) && AdjustingOcclusionsViewModel.StaticAdaptationPossible && _occlusalOcclusionService.IsOcclusionAdaptationMissing(false))
        {
            // Besides the notification, the occlusion warning selects the freeform tab and turns
            // on adapt mode so the user lands on the right tool.
            DentalGUIHelper.SolverenNotification.Show("AdaptUnadaptedOcclusion", true);
            tabItemFreeform.IsSelected = true;
            btnAdaptMode.IsChecked = true;
            adaptControl.StartFlashBorderAnimationStaticOcclusal();
            opened = _warnedOcclusion = true;
        }

        // && binds tighter than ||, so this reads pontic missing OR (waxup setting on AND waxup
        // missing) OR mockup/waxup/hard-cut missing; the waxup check runs only when its setting is
        // on.
        var ponticAdaptationMissing = BasalOcclusionService.IsPonticAdaptationMissing() || ApplicationSettings.FreeformAdaptWarnIfWaxupUnadapted && BasalOcclusionService.IsWaxupAdaptationMissing() || BasalOcclusionService.IsMockupWaxupOrHardCutAdaptationMissing();

        if (_warnedPontic == false && (ApplicationSettings.FreeformWarnIfGingivaAdaptationMissing ?? !ApplicationSettings.SolverenOrthoMode) && AdjustingOcclusionsViewModel.PonticAdaptationPossible && ponticAdaptationMissing)
        {
            DentalGUIHelper.SolverenNotification.Show("AdaptUnadaptedGingiva", true);
            tabItemFreeform.IsSelected = true;
            btnAdaptMode.IsChecked = true;
            adaptControl.StartFlashBorderAnimationBasal();
            opened = _warnedPontic = true;
        }
        // True only when none of the three warnings opened in this call; warnings from earlier
        // calls do not reappear because of their flags.
        return opened == false;
    }

    /// <summary>
    /// True only when one of the two skip settings applies and, in every jaw that has applicable
    /// teeth, those teeth form exactly one bridge.
    /// </summary>
    private bool ShouldApproximalWarningForBridgesBeSkipped()
    {
        // A null answer from UseDuplicateDentureToothWorkflow is treated as not using that
        // workflow.
        var skipApproximalWarningIfBridgeWillBeDeleted = ProstheticToothSet.UseDuplicateDentureToothWorkflow(m_processor.ApplicableTeeth) ?? false;
        var skipApproximalWarningIfBridgeWillBeDeletedStep1 = skipApproximalWarningIfBridgeWillBeDeleted && ApplicationSettings.DuplicateDentureFreeFormProcessorSkipApproximalWarningOnConnectedTeeth;

        var jaw = GetJaw();
        // Step 2 requires step 1's workflow to be off, so at most one of the two settings is
        // consulted for a case.
        var skipApproximalWarningIfBridgeWillBeDeletedStep2 = !skipApproximalWarningIfBridgeWillBeDeleted && jaw.IsFullDentureOrSingleArchDentureCase && ApplicationSettings.TotalProsthesisFreeformProcessorSkipApproximalWarningOnConnectedTeeth;

        var allApplicableTeethUpper = m_processor.ApplicableTeethUpper;
        var bridgesUpper = ToothSorter.FindBridges(allApplicableTeethUpper, false, false, [ToothPartType.BoneAndGingiva]);
        var allApplicableTeethLower = m_processor.ApplicableTeethLower;
        var bridgesLower = ToothSorter.FindBridges(allApplicableTeethLower, false, false, [ToothPartType.BoneAndGingiva]);

        // A jaw with no applicable teeth counts as connected. Example: upper empty and lower
        // forming one bridge gives true; lower forming two bridges gives false.
        bool allProsthesisAreConnectedTogether = ((allApplicableTeethUpper.Count == 0 || bridgesUpper.Count == 1) && (allApplicableTeethLower.Count == 0 || bridgesLower.Count == 1));
        return (skipApproximalWarningIfBridgeWillBeDeletedStep1 || skipApproximalWarningIfBridgeWillBeDeletedStep2) && allProsthesisAreConnectedTogether;
    }
    #endregion

    #region Processor

    #region Handle Min Thickness Issue

    /// <summary>
    /// Re-runs automatic occlusion and approximal adjustment after the min-thickness special
    /// handling changed, but only with auto adjust on, its setting on and inside the wizard.
    /// </summary>
    private async Task HandleMinThicknessSpecialChanged()
    {
        if (FreeformAutoAdjust == false || ApplicationSettings.MinThicknessAllowSpecialHandling_FreeformAutoAdjustAgain == false || IsInsideWizard == false)
        {
            return;
        }

        var result = await AdjustingOcclusionsViewModel.AutoAdjustOcclusionsAndApproximal(ApplicationSettings.AutoAdjustUseAnatomicDeformationApproximal, true);
        // If the adjustment executed nothing, no notification is shown.
        if (result.AtLeastOneExecuted == false)
        {
            return;
        }

        // When any applicable tooth has a Model or Restoration part, the blockout text is shown
        // before the general auto-adjust message.
        if (m_processor.ApplicableTeeth.SelectMany(t => t.GetPartsOfTypes([ToothPartType.Model, ToothPartType.Restoration])).Any(tp => tp != null))
        {
            SolverenNotification.Show(ConfigBase.Translation[$"OcclusionsAutoAdjusted.Blockout"] + "\n\n" + ConfigBase.Translation[$"OcclusionsAutoAdjusted"], $"OcclusionsAutoAdjusted.Title", MessageBoxImage.Information, true);
        }
        else
        {
            SolverenNotification.Show(ConfigBase.Translation[$"OcclusionsAutoAdjusted"], $"OcclusionsAutoAdjusted.Title", MessageBoxImage.Information, true);
        }

        // Counts applicable teeth whose part to modify used CopyAndPasteToothProcessor; the flag
        // is true only when that count is exactly one.
        var onlyOneApplicableTooth = m_processor.ApplicableTeeth.Select(t => m_processor.GetPartToModify(t)).Count(tp => tp != null && tp.GetProcessorsUsed(typeof(CopyAndPasteToothProcessor))) == 1;
        // The extra notice appears when dynamic occlusions are supported and static adaptation is
        // possible but dynamic adaptation is not.
        if (AdjustingOcclusionsProcessor.DynamicOcclusionsSupported && AdjustingOcclusionsViewModel.StaticAdaptationPossible && AdjustingOcclusionsViewModel.DynamicAdaptationPossible == false && onlyOneApplicableTooth)
        {
            SolverenNotification.Show($"OcclusionsAutoAdjusted.NoDynamicOcclusionsForCopyAndPaste.Message", $"OcclusionsAutoAdjusted.NoDynamicOcclusionsForCopyAndPaste.Title", MessageBoxImage.Information, true);
        }
    }
    #endregion

    #region Changed Something

    /// <summary>
    /// Latches changedSomething to true when any part to modify changed since the undo/redo backup.
    /// It does nothing without a processor or undo information and never clears the flag.
    /// </summary>
    public void changedSomethingUpdate()
    {
        if (m_processor == null)
        {
            return;
        }
        // Skipped once the flag is already true; Any stops at the first changed part, and a null
        // from PartChangedSinceBackup counts as unchanged.
        if (changedSomething == false && m_processor.m_UndoRedoControlInformation != null && (m_processor as IProcessor).GetAllPartsToModify(true).Any(p => m_processor.m_UndoRedoControlInformation.PartChangedSinceBackup(p) == true))
        {
            changedSomething = true;
        }
    }
    #endregion
    #region Reject
    /// <summary>
    /// Returns false when the user keeps the changes. Otherwise it restores visibility, undoes the
    /// processor's action and unhooks surgical guide handlers, then returns true.
    /// </summary>
    public override bool Reject()
    {
        MouseInteractionStatisticsFinish();
        if (AdjustingOcclusionsViewModel.ApproximalAdaptationPossible)
        {
            AdjustingOcclusionsViewModel.ApproximalViewModel?.ResetApproximalNeighborsModeToDefault();
        }
        if (Resource<CheckBox>("chkSelectionBrush") != null)
        {
            Resource<CheckBox>("chkSelectionBrush").IsChecked = false;
        }
        // The attachment cancel handler is called directly with null sender and arguments.
        attachmentButtonCancel_Click(null, null);

        attachmentCleanupGhostAttachments();

        changedSomethingUpdate();

        // The reject question is asked only when something changed and the main window has not
        // already stored an answer to the accept question; with no window it is always asked.
        // AskForReject returning false keeps the edit.
        if (changedSomething && ((this.GetDentalCADWindow() == null || this.GetDentalCADWindow().DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == null) && !AskForReject()))
        {
            return false;
        }

        RestoreTransparencyAndMouseColliderFlag();
        RestoreVisibilityFlags();

        // For telescope processors, GingiTool parts marked as having used
        // ShrinkTelescopesProcessor are recorded before UndoAction, and SetProcessorsUsed is
        // called on them again afterwards.
        var disableTelescopeShrinkTheseProcessors = new List<ToothPart>();
        if (m_processor is FreeformTelescopeProcessor)
        {
            foreach (var tth in m_processor.ApplicableTeeth)
            {
                var p = m_processor.GetPartToModify(tth);
                // The Contains check keeps each part once even if several teeth return the same
                // part.
                if (p != null && p.PartType == ToothPartType.GingiTool && p.GetProcessorsUsed(typeof(ShrinkTelescopesProcessor)) && !disableTelescopeShrinkTheseProcessors.Contains(p))
                {
                    disableTelescopeShrinkTheseProcessors.Add(p);
                }
            }
        }

        m_processor.UndoAction();

        if (m_processor is FreeformTelescopeProcessor)
        {
            foreach (var part in disableTelescopeShrinkTheseProcessors)
            {
                part.SetProcessorsUsed(typeof(ShrinkTelescopesProcessor));
            }
        }

        DisposeBlockoutVisualizer();

        // The selection handlers are removed only for the surgical guide merged processor.
        if (IsSurgicalGuideFreeformMergedProcessor)
        {
            surgicalGuideSelectionFreeform.SelectionChanged -= OnSurgicalGuideSelectionChange;
            surgicalGuideSelectionAnatomic.SelectionChanged -= OnSurgicalGuideSelectionChange;
        }

        return true;
    }


    #endregion


    #region RestoreVisibilityFlags

    /// <summary>
    /// For parts edited from files, vertex coloring is switched back on only when the part was
    /// flagged to turn it back on and still has a 2D-texture-like coloring; this happens before the
    /// base restore.
    /// </summary>
    public override void RestoreVisibilityFlags()
    {
        // On editing parts stored as file, we must restore the vertex coloring stored in the file
        if (UseVertexColoringTurnBackOn is { Count: > 0 })
        {
            foreach (var toothPart in UseVertexColoringTurnBackOn.Keys)
            {
                if (UseVertexColoringTurnBackOn[toothPart] && toothPart.HasVertexColoringLike2DTexture)
                {
                    toothPart.UseVertexColoring = true;
                }
            }
        }

        base.RestoreVisibilityFlags();
    }
    #endregion

    #region SaveSceneResetUseColorCodingToState

    /// <summary>
    /// Ends a scene save: backs up brush vertex flags again, puts back the coloring values stashed
    /// at save start, then empties the stash so a later save starts clean.
    /// </summary>
    protected override void OnSaveSceneEnd(object sender, EventArgs e)
    {
        // GetJaw() may be null, in which case null is passed as the part list.
        _BrushSelectionUndoRedo?.BackupAdditionalVertexDataFlags(GetJaw()?.AllParts);

        foreach (var viewerObject in _vertexColoringBackupTmp.Keys)
        {
            viewerObject.UseVertexColoring = _vertexColoringBackupTmp[viewerObject];
        }
        _vertexColoringBackupTmp.Clear();

        base.OnSaveSceneEnd(sender, e);
    }

    /// <summary>
    /// Starts a scene save: restores brush vertex flags from backup and, for every backed-up
    /// object, stashes its current coloring and applies the backed-up value so the saved scene uses
    /// it.
    /// </summary>
    protected override void OnSaveSceneStart(object sender, EventArgs e)
    {
        _BrushSelectionUndoRedo?.RestoreAdditionalVertexDataFlagsFromBackup();

        foreach (var viewerObject in _vertexColoringBackup.Keys)
        {
            _vertexColoringBackupTmp[viewerObject] = viewerObject.UseVertexColoring;
            viewerObject.UseVertexColoring = _vertexColoringBackup[viewerObject];
        }

        base.OnSaveSceneStart(sender, e);
    }

    #endregion
    #region Dispose
    /// <summary>
    /// Returns early when Processor is null; because the finally block sets Processor to null, a
    /// second Dispose call does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (Processor == null)
        {
            return;
        }

        // The finally block guarantees base.Dispose runs and Processor is cleared even if any
        // cleanup step throws.
        try
        {
            MouseInteractionStatisticsFinish();
            _p_OnMouseDownObject_LastPart = null;

            if (undoRedoControlFormWithBrush?.UndoRedoControlInformation != null)
            {
                undoRedoControlFormWithBrush.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            }

            m_processor.OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired -= M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;
            IDistanceToAntagonists.OnDistanceToAntagonistsModeChanged -= OnDistanceToAntagonistsModeChanged;
            RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;

            ClearProstheticBlankVisualization();

            _BrushSelectionUndoRedo?.RestoreAdditionalVertexDataFlagsFromBackup();
            BrushModifiedParts.ForEach(tp => tp.OnMouseMoveOverObject -= vo_OnMouseMoveOverObject);

            // Puts every object's backed-up vertex coloring back and empties the backup so it is
            // not applied twice.
            foreach (var viewerObject in _vertexColoringBackup.Keys)
            {
                viewerObject.UseVertexColoring = _vertexColoringBackup[viewerObject];
            }
            _vertexColoringBackup.Clear();

            if (Resource<CheckBox>("chkSelectionBrush") != null)
            {
                Resource<CheckBox>("chkSelectionBrush").IsChecked = false;
            }

            AdaptToGingiva.ClearCache();
            AttachmentDisableMode(true);

            ShowDeformationAreaUnderMouseCursor(GetScene(), false);
            ClearAttachmentUndoRedo();
            DestroyRegistration3DToolBrush();
            DestroySplineCurve();

            CloseProductionBlankProcessorControl();

            _BrushSelectionUndoRedo = null;


            // Unhooks every applicable tooth's part: mesh and mouse events, preform intrusion
            // visualization, passive deformation data and the freeforming permission.
            foreach (var tth in m_processor.ApplicableTeeth)
            {
                var teethPart = m_processor.GetPartToModify(tth);
                if (teethPart == null)
                {
                    continue;
                }

                teethPart.OnMeshChanged -= p_OnMeshChanged;
                CorrectPlacementProcessor.SetPreformIntrusionVisualization(tth, teethPart, false, true);

                teethPart.FreeformDestroyPassiveDeformationInformation(false);
                teethPart.FreeformingAllowed = false;
                teethPart.OnMouseDownObject -= p_OnMouseDownObject;
                teethPart.OnMouseUpObject -= p_OnMouseUpObject;
                teethPart.OnMouseLeaveObject -= p_OnMouseLeaveObject;

                // The texture and connector cleanup below runs only while thickness visualization
                // is checked.
                if (checkBoxVisualizeThickness.IsChecked == false)
                {
                    continue;
                }

                // Clears texture slot 2, then removes connector parts from each tooth of the part,
                // disposing each before removal.
                teethPart.SetTexture(2, false, null);
                foreach (var tth2 in teethPart.Teeth)
                {
                    if (tth2 == null)
                    {
                        continue;
                    }
                    var connector = tth2[ToothPartType.ToothToothConnector] as ConnectorEditInterface; // Connectors
                    if (connector == null)
                    {
                        continue;
                    }

                    connector.Dispose();
                    tth2.RemovePart(connector);
                }
            }

            if (m_processor is FreeformVirtualWaxUpBaseProcessor)
            {
                foreach (var tth in m_processor.ApplicableTeeth)
                {
                    var teeth_Part = m_processor.GetPartToModify(tth);
                    if (teeth_Part == null)
                    {
                        continue;
                    }

                    // Only the IsVirtualWaxUpBasis bit is cleared; all other static feature labels
                    // on the part stay set.
                    teeth_Part.FreeformStaticFeatureLabels &= ~FeatureLabel.IsVirtualWaxUpBasis; // reset the label does not reset accidently generated ponti contact lines etc.
                }
            }

            FixOrUnfixBottom(false);
            FixOrUnfixTop(false);
            FixOrUnfixOnPreparation(false);


            m_UpdatePreformVisualuzationIfPossibleTries.Clear();
            m_UpdatePreformVisualuzationIfPossibleLastDrawCalls.Clear();

            if (AdjustingOcclusionsServices != null)
            {
                AdjustingOcclusionsServices.Dispose();
                AdjustingOcclusionsServices = null;
            }

            if (GetScene() != null)
            {
                GetScene().MouseWheelShiftSlider = null;
                GetScene().MouseWheelControlSlider = null;
                GetScene().OnMouseMoveOverObject -= Attachment_FreeformProcessorControl_OnMouseMoveOverObject;
                GetScene().OnMouseDownObject -= Attachment_FreeformProcessorControl_OnMouseDownObject;
                GetScene().SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically = false;
                GetScene().GetContextMenuStripContent -= FreeformFree_GetContextMenuStripContent;
            }

            DisableFreeformGrayOut();

            if (m_Viewer != null)
            {
                // The settings are read into a local, reset to defaults with edge length limits
                // cleared, and assigned back to the viewer.
                var freeformSettings = m_Viewer.FreeformSettings;
                freeformSettings.type = FreeformType.None_Default;
                freeformSettings.DirectionType = FreeformDirectionType.FreeSpace_Default;
                freeformSettings.PassiveDeformationEnabled = 0;
                freeformSettings.DoNotMoveTheseFeatureLabels = 0;
                freeformSettings.DoNotMoveTheseFeatureLabelsActivlyButAllowToMoveThemIndirectlyOrPostProcessThem = 0;
                freeformSettings.EdgeLengthMinimum = null;
                freeformSettings.EdgeLengthMaximum = null;
                m_Viewer.FreeformSettings = freeformSettings;
                m_Viewer.FreeformButtons = ViewerMouseButtons.None;

                m_Viewer.MouseUp -= m_Viewer_MouseUp;
                m_Viewer.OnMouseDownObjectBeforeProcessingObjects -= m_Viewer_OnMouseDownObjectBeforeProcessingObjects;
                m_Viewer.ShowBrushOnMeshes = false;
                m_Viewer.ShowFreeformBrushOnMesh = false;
            }

            (Processor as IProcessor).InitMeshAcceleratorsForModifiedParts();

            _distanceToAntagonistVisualizationLock?.Dispose();
            _distanceToAntagonistVisualizationLock = null;

            // Undo/redo success and failure handlers on the processor are removed only when its
            // undo information exists.
            if (m_processor != null && m_processor.m_UndoRedoControlInformation != null)
            {
                m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
                m_processor.m_UndoRedoControlInformation.OnUndoRedoActionFailedEvent -= m_UndoRedoControlInformation_OnUndoRedoActionFailedEvent;
            }

            // The attachment undo before/after handlers are removed only when that control has no
            // UndoRedoControlInformation.
            if (undoRedoAttachmentChanges.UndoRedoControlInformation == null)
            {
                undoRedoAttachmentChanges.OnUndoRedoBefore -= attachment_undoRedoAttachmentChanges_UndoRedoBefore;
                undoRedoAttachmentChanges.OnUndoRedoAfter -= attachment_undoRedoAttachmentChanges_UndoRedoAfter;
            }


            undoRedoControlFreeform?.Dispose();
            undoRedoControlAnatomic?.Dispose();
            undoRedoControlFormWithBrush?.Dispose();
            undoRedoAttachmentChanges?.Dispose();
            undoRedoControlSurgicalGuideAdapt?.Dispose();
            adaptControl?.Dispose();

            _SelectionBrushIsActive = false;

            if (_minThicknessSpecialHandlingViewModel != null)
            {
                _minThicknessSpecialHandlingViewModel.Unload();
                _minThicknessSpecialHandlingViewModel = null;
            }
        }
        finally
        {
            base.Dispose(disposing);
            // Clearing Processor marks the control as disposed for the early return at the top.
            Processor = null;
        }
    }
    #endregion
    #endregion
    #region Passive Deformation
    /// <summary>
    /// Switches passive deformation off (0) and resets the freeform type; the settings go through
    /// FreeformSettingsCustomize before being applied. Does nothing without a viewer.
    /// </summary>
    private void DisablePassiveDeformation()
        {
            if (m_Viewer == null)
            {
                return;
            }

            var fs = m_Viewer.FreeformSettings;
            fs.PassiveDeformationEnabled = 0;
            fs.type = FreeformType.None_Default;
            m_Viewer.FreeformSettings = FreeformSettingsCustomize(fs);
        }

        /// <summary>
        /// Hides both brushes and switches to the direct Laplace passive-deformation type with
        /// PassiveDeformationEnabled -1 (0 in Disable and Dispose). Weight bounds are 0.001 to 0.5
        /// and adaptive triangulation is off. Freeforming is bound to the left mouse button; does
        /// nothing without a viewer.
        /// </summary>
        private void EnablePassiveDeformation()
        {
            if (m_Viewer == null)
            {
                return;
            }

            GetScene().ShowFreeformBrushOnMesh = false;
            GetScene().ShowBrushOnMeshes = false;

            var fs = m_Viewer.FreeformSettings;
            fs.type = FreeformType.Direct_NewLaplace_PassiveDeformationRebuildChanges_NoEnvelopeSpheres;
            fs.PassiveDeformationEnabled = -1;
            fs.PassiveDeformationLowerWeightBound = 0.001;
            fs.PassiveDeformationUpperWeightBound = 0.5;
            fs.AdaptiveTriangulation = false;

            m_Viewer.FreeformSettings = FreeformSettingsCustomize(fs);
            m_Viewer.FreeformButtons = ViewerMouseButtons.Left;
        }

        #endregion
    }
