/*
 * Prepares this margin-definition control for the current tooth before the user starts editing.
 * Inside an hourglass and a temporary running state of AsyncAwaitHelper, it sets up three
 * undo/redo stores and binds the undo control to the one kept on dtj. It also hooks tooth, jaw and
 * scene events, saves visibility and collider flags of the jaw's parts, then dims or hides them
 * and applies lighting and backface settings. From existing curves and configuration settings it
 * chooses the starting tab and drawing tool, and guesses a margin when none is present. After the
 * scopes close it refreshes the UI, applies remembered tool and subgingiva choices, registers
 * hotkeys, and may auto-accept and return early.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using welnodor.Maintenance;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    public partial class PreparationMarginProcessorControl : IProcessorControl, IComponentConnector
    {
        public async Task InitializeProcessor()
        {
            using (HourGlassHolder hrHolder = new HourGlassHolder())
            using (this.AsyncAwaitHelper.CreateTemporarySetRunning())
            {
                this.isPreparingControl = true;
                this.ProcessorAsyncSettings.EnableCancel = true;
                this.SetOverlayForPostAndCore();
                this.AsyncAwaitHelper.OnIsRunningChanged += this.asyncAwaitHelper_OnIsRunningChanged;
                // The delegate is empty; the await only passes control once through the helper's
                // call path before the setup continues.
                await this.AsyncAwaitHelper.callFuncAsync(delegate
                {
                });
                // Logs a usage statistic and records that a repair edit object existed at
                // initialization; this method only ever sets the flag to true.
                if (this.dtj != null && this.dtj.m_RepairEditObject != null)
                {
                    SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.InitializedWithRepair");
                    this._RepairEditObjectInitializedAtLeastOnce = true;
                }
                this.TemporaryDisableDistanceToAntagonist(true);
                // The closed free-draw undo store is kept on dtj and reused if it already exists,
                // whereas the open-draw and repair stores are created new on every call.
                if (this.dtj.m_UndoInformationForDrawingInterface == null)
                {
                    this.dtj.m_UndoInformationForDrawingInterface = new UndoRedoControlInformation();
                }
                this.m_UndoRedoControlInformationForFreeDrawClosed = this.dtj.m_UndoInformationForDrawingInterface;
                this.m_UndoRedoControlInformationForFreeDrawOpen = new UndoRedoControlInformation();
                this.m_UndoRedoControlInformationForRepairObject = new UndoRedoControlInformation();
                // Success handlers are attached to all three stores, but a failure handler only to
                // the open free-draw store.
                this.m_UndoRedoControlInformationForFreeDrawOpen.OnUndoRedoActionFailedEvent += this.m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionFailedEvent;
                this.m_UndoRedoControlInformationForFreeDrawOpen.OnUndoRedoActionSuccessEvent += this.m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionSuccessEvent;
                this.m_UndoRedoControlInformationForFreeDrawClosed.OnUndoRedoActionSuccessEvent += this.m_UndoRedoControlInformationForFreeDrawClosed_OnUndoRedoActionSuccessEvent;
                this.m_UndoRedoControlInformationForRepairObject.OnUndoRedoActionSuccessEvent += this.m_UndoRedoControlInformationForRepairObject_OnUndoRedoActionSuccessEvent;
                if (this.undoRedoControl != null)
                {
                    // The undo control starts on the closed-curve store; turning auto-dispose off
                    // keeps the control from disposing that store, which dtj also holds, when its
                    // property is later set to null.
                    this.undoRedoControl.UndoRedoControlInformation = this.m_UndoRedoControlInformationForFreeDrawClosed;
                    this.undoRedoControl.AutoDisposeUndoRedoControlInformationIfSetToNull = new bool?(false);
                }
                // The transparency and collider snapshot is skipped while an imported margin is
                // auto-accepted or the backup is postponed; the same condition is checked again
                // before UpdateTransparencyAndVisibilityFlag near the end.
                if (!PreparationMarginProcessorControl._autoAcceptImportedMargin.GetValueOrDefault() && !PreparationMarginProcessorControl._postponeVisibilityBackup)
                {
                    this.SaveTransparencyAndMouseColliderFlag();
                }
                this.m_firstRun = true;
                await this.AsyncAwaitHelper.callFuncAsync(delegate
                {
                    this.ClearAllMargins();
                });
                Tooth currentTooth = this.CurrentTooth;
                // Removing before adding keeps a single subscription when InitializeProcessor runs
                // again for the same tooth; the jaw handler below follows the same pattern.
                currentTooth.OnChanged -= this.Tooth_OnChangedPart;
                currentTooth.OnChanged += this.Tooth_OnChangedPart;
                if (currentTooth.Jaw != null)
                {
                    currentTooth.Jaw.OnToothPartChanged -= this.Jaw_OnToothPartChanged;
                    currentTooth.Jaw.OnToothPartChanged += this.Jaw_OnToothPartChanged;
                }
                // Each part's visibility is saved before any change, and parts not in the same jaw
                // as the current tooth are then hidden, so the saved flags hold the state from
                // before this control touched them.
                using (List<ToothPart>.Enumerator enumerator = currentTooth.Jaw.AllParts.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ToothPart toothPart = enumerator.Current;
                        this.SaveVisibilityFlag(toothPart);
                        if (!toothPart.IsInSameJaw(this.CurrentTooth))
                        {
                            toothPart.Visible = false;
                        }
                    }
                }
                this.PreparationMarginAxisSetToDefaultIfRequired(true);
                // Opposing teeth are drawn at 0.1 opacity and marked NotAColliderForCollection.
                using (List<ToothPart>.Enumerator enumerator = currentTooth.Jaw.AllPartsOfType(ToothPartType.OpposingTooth).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ToothPart toothPart = enumerator.Current;
                        toothPart.Opacity = 0.1;
                        toothPart.IsMouseCollider = MouseColliderState.NotAColliderForCollection;
                    }
                }
                // During emergence profile detection, the bottom tooth, model bottom and scanned
                // neighbor keep their appearance. Otherwise each of them that exists gets the same
                // 0.1 opacity and collider state as the opposing teeth.
                if (!this.IsEmergenceProfileDetection)
                {
                    if (currentTooth[ToothPartType.BottomTooth] != null)
                    {
                        currentTooth[ToothPartType.BottomTooth].Opacity = 0.1;
                        currentTooth[ToothPartType.BottomTooth].IsMouseCollider = MouseColliderState.NotAColliderForCollection;
                    }
                    if (currentTooth[ToothPartType.BottomOfModel] != null)
                    {
                        currentTooth[ToothPartType.BottomOfModel].Opacity = 0.1;
                        currentTooth[ToothPartType.BottomOfModel].IsMouseCollider = MouseColliderState.NotAColliderForCollection;
                    }
                    if (currentTooth[ToothPartType.ScannedNeighbor] != null)
                    {
                        currentTooth[ToothPartType.ScannedNeighbor].Opacity = 0.1;
                        currentTooth[ToothPartType.ScannedNeighbor].IsMouseCollider = MouseColliderState.NotAColliderForCollection;
                    }
                }
                // The original material is kept before the backside colour scaling further down
                // alters the part's material.
                this.RenderMaterialOrig = this.Part.RenderMaterial;
                this.Part.ApplyTransformationToMeshUsingJawMatrix(currentTooth.CurrentJawTransformation);
                // The scene is stored in m_Viewer and used later for the double-click
                // subscription.
                this.m_Viewer = this.Part.Scene;
                string toothDescription = this.GetToothDescription();
                this.ToothSelectionDisabled = true;
                this.toothNumberText_TextBlock.Content = toothDescription;
                // Records whether a valid closed interface existed before this initialization
                // changed anything.
                this._GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization = this.HasValidDrawnClosedInterface;
                // A curve needs more than two points to count. If there is no usable closed
                // free-draw curve, dtj holds a margin of at least three points, and the detect tab
                // is not checked, the control switches to the correction-draw tab with closed free
                // draw activated.
                if (this.DrawInterfaceFreeClosed == null || this.DrawInterfaceFreeClosed.PointCount <= 2)
                {
                    if (this.dtj.m_PreparationMargin != null)
                    {
                        if (this.dtj.m_PreparationMargin.PointCount > 2)
                        {
                            bool? isChecked = this.btnDetect.IsChecked;
                            if (!isChecked.GetValueOrDefault())
                            {
                                var prevIscheckedValue = this.btnCorrectDraw.IsChecked;
                                if (!prevIscheckedValue.GetValueOrDefault())
                                {
                                    this.btnCorrectDraw.IsChecked = true;
                                }
                                if (!this.FreeDrawClosedActivated)
                                {
                                    this.FreeDrawClosedActivated = true;
                                }
                            }
                        }
                    }
                }
                // Tool cascade: with a valid, activated closed interface, feature-line drawing is
                // turned off. Otherwise plain free draw is chosen if feature line was already
                // checked with a valid interface, or for a waxup bottom. Digital impressions and
                // model creator mode use feature line only when their curvature setting is on and
                // magnetic drawing is possible; other scans use the non-digital setting the same
                // way.
                if (this.HasValidDrawnClosedInterface && this.FreeDrawClosedActivated)
                {
                    this.buttonFreedrawByFeatureLine.IsChecked = false;
                }
                else
                {
                    bool? isChecked = this.buttonFreedrawByFeatureLine.IsChecked;
                    if (isChecked.GetValueOrDefault() && this.HasValidDrawnClosedInterface)
                    {
                        this.buttonFreeDraw.IsChecked = true;
                    }
                    else if (this.dtj is WaxupBottomMarginProcessor)
                    {
                        this.buttonFreeDraw.IsChecked = true;
                    }
                    else if (currentTooth.Jaw.DigitalImpressionScan || Config.ApplicationSettings.ModelCreatorMode)
                    {
                        if (Config.ApplicationSettings.PreparationMarginDigitalImpressionFreedrawUseCurvature && this.IsMagneticPossible)
                        {
                            this.buttonFreedrawByFeatureLine.IsChecked = true;
                        }
                        else
                        {
                            this.buttonFreeDraw.IsChecked = true;
                        }
                    }
                    else if (Config.ApplicationSettings.PreparationMarginNonDigitalImpressionFreedrawUseCurvature && this.IsMagneticPossible)
                    {
                        this.buttonFreedrawByFeatureLine.IsChecked = true;
                    }
                    else
                    {
                        this.buttonFreeDraw.IsChecked = true;
                    }
                }
                // The first statistic records the generated part type. The second is logged only
                // when dtj's exact type, not a subclass, is PreparationMarginProcessor and the
                // tooth has a DesignFinishLines part.
                SolverenAppInfo.StatisticsLogUsage("MarginDefinitionStart_ForType_" + this.dtj.DetermineGenerateToothPartType(this.CurrentTooth).ToString());
                if (this.dtj.m_PreparationMargin != null && ((this.dtj).GetType() == typeof(PreparationMarginProcessor) && this.CurrentTooth[ToothPartType.DesignFinishLines] != null))
                {
                    SolverenAppInfo.StatisticsLogUsage("MarginDefinitionStartWithImportedMargin_ForType_" + this.dtj.DetermineGenerateToothPartType(this.CurrentTooth).ToString());
                }
                this.InitDetector();
                // The cloud crown generation task is started and stored without being awaited
                // here, and only when the cloud backend is not forbidden and triggering from
                // margin detection is allowed.
                if (!Config.ApplicationSettings.CloudBackendForbidden && Config.ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetection)
                {
                    this._InitCloudCrownGenerationTask = this.InitCloudCrownGeneration();
                }
                if (this.checkBoxHideNeighbors != null && this.HideNeighborsDisabledCompletly)
                {
                    this.checkBoxHideNeighbors.IsChecked = false;
                }
                this.AttachOrDetatchPartSpecificMouseEvents(true);
                this.m_Viewer.MouseDoubleClick += this.scene_MouseDoubleClick;
                // Special lighting is used when the general setting is on. It is also used when
                // the insertion-axis variant is on and an axis is known: the stored start axis is
                // finite and non-zero, or dtj reports an axis for this tooth.
                if (Config.ApplicationSettings.PreparationMargingDetectorSpecialLighting ||
                    ((!this._axisInsertionOnStart.isNaN_Or_Infinity && !this._axisInsertionOnStart.isZeroVector ||
                    this.dtj.IsAxisInsertionDefinedForTooth(currentTooth))
                    && Config.ApplicationSettings.PreparationMargingDetectorSpecialLightingWithInsertionAxis))
                {
                    this.SetPreparationMarginLighting(true);
                }
                // Remove-then-add on each scene event avoids duplicate handlers when the control
                // is initialized again.
                this.GetScene().OnViewerKeyDown -= this.PreparationMarginProcessorControl_OnViewerKeyDown;
                this.GetScene().OnViewerKeyDown += this.PreparationMarginProcessorControl_OnViewerKeyDown;
                this.GetScene().OnMouseDownObject -= this.PreparationMarginProcessorControl_OnMouseDownObject;
                this.GetScene().OnMouseDownObject += this.PreparationMarginProcessorControl_OnMouseDownObject;
                this.GetScene().MouseUp -= this.PreparationMarginProcessorControl_MouseUp;
                this.GetScene().MouseUp += this.PreparationMarginProcessorControl_MouseUp;
                // The antagonist distance precalculation is awaited through the helper before
                // clipping is enabled and button states are refreshed.
                await this.AsyncAwaitHelper.callFuncAsync(this.PreCalculateDistanceToAntoginist);
                this.ClipViewEnabled = true;
                this.Button_Status();
                // A closed curve with more than two points opens the correction-draw tab with
                // closed-curve editing enabled and checked; otherwise the detect tab is used. The
                // draw-tab decision further down can still override this.
                if (this.DrawInterfaceFreeClosed != null && this.DrawInterfaceFreeClosed.PointCount > 2)
                {
                    this.btnCorrectDraw.IsChecked = true;
                    this.buttonFreeDrawClosed.IsEnabled = true;
                    this.buttonFreeDrawClosed.IsChecked = true;
                }
                else
                {
                    this.btnDetect.IsChecked = true;
                }
                this.Part.Visible = true;
                // The culling state is captured only when nothing is stored yet, so a repeated
                // initialization keeps the first captured value.
                if (this.m_TriangleBackfaceCullingOld == null)
                {
                    this.m_TriangleBackfaceCullingOld = new bool?(this.Part.TriangleBackfaceCulling);
                }
                if (Config.ApplicationSettings.PreparationMarginHideBackfaces && this.BackfaceCullingAllowed)
                {
                    this.Part.TriangleBackfaceCulling = true;
                }
                if (Config.ApplicationSettings.PreparationMarginColorBacksides && this.BackfaceCullingAllowed)
                {
                    // The material is read into a local, given a backside colour scaling of -1.0
                    // and assigned back to the part.
                    RenderMaterial renderMaterial = this.Part.RenderMaterial;
                    renderMaterial.BackSideColorScaling = -1.0;
                    this.Part.RenderMaterial = renderMaterial;
                }
                if (Config.ApplicationSettings.PreparationMarginAutoHideAllOtherParts)
                {
                    this.HideNeighborParts(true);
                }
                // A marker is created only when dtj's exact type is
                // CorrectPreparationMarginProcessor.
                if (Config.ApplicationSettings.PreparationMarginSegmentAndHideNeighbors && this.dtj.GetType() == typeof(CorrectPreparationMarginProcessor))
                {
                    this.CreateMarkerIfNeeded(true);
                }
                // With no margin or an empty one, dtj guesses an initial margin; if the guess is
                // null, the UI is left unchanged. An existing margin is instead made a mouse
                // collider so it can be picked.
                if (this.PreparationMargin == null || this.PreparationMargin.PointCount == 0)
                {


                    this.PreparationMargin = this.dtj.GuessInitialMargin(this.CurrentTooth, null);
                    if (this.PreparationMargin != null)
                    {
                        this.UpdateUIAfterPreprationMarginChange(this.PreparationMargin);

                    }
                }
                else
                {
                    MeshCurveObjectDotNet preparationMargin = this.PreparationMargin;
                    if (preparationMargin != null)
                    {
                        preparationMargin.IsMouseCollider = MouseColliderState.IsCollider;
                    }
                }
                // Imported margins of all types are made pickable as well.
                using (List<ToothPart>.Enumerator enumerator = this.CurrentTooth.GetAllPartsByType(ToothPartTypeCollection.ImportedMarginsOfAllTypes).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.IsMouseCollider = MouseColliderState.IsCollider;
                    }
                }
                if (Config.ApplicationSettings.PreparationMarginProcessorShowToothNumbers)
                {
                    if (this.CurrentTooth != null)
                    {
                        // All tooth numbers of the jaw are hidden first, then only those in the
                        // same jaw as the current tooth are shown.
                        ShowAxisProcessor.HideToothNumbers(this.CurrentTooth.Jaw);
                        ShowAxisProcessor.ShowToothNumbersInSameJaw(this.GetScene(), this.CurrentTooth.Jaw, this.CurrentTooth);
                    }
                }
                if (this.m_TriangleBackfaceCullingOld == null)
                {
                    this.m_TriangleBackfaceCullingOld = new bool?(this.Part.TriangleBackfaceCulling);
                }
                this.SetPreparationMarginRenderEffect(true);
                // Set as the last step inside the hourglass and running scopes.
                this._CurrentToothPrepared = true;
            }
            this.TemporaryDisableDistanceToAntagonist(true);
            this.SetDefaultView();
            // The UI is refreshed from the closed free-draw curve when it has more than two
            // points, otherwise from the preparation margin if one exists.
            if (this.DrawInterfaceFreeClosed != null && this.DrawInterfaceFreeClosed.PointCount > 2)
            {

                this.UpdateUIAfterPreprationMarginChange(this.DrawInterfaceFreeClosed);

            }
            else if (this.PreparationMargin != null)
            {

                this.UpdateUIAfterPreprationMarginChange(this.PreparationMargin);

            }
            // The starting tab depends on dtj's type, whether the jaw is a digital impression, and
            // whether the reconstruction is an inlay or a veneer. For the draw tab, plain free
            // draw is also checked when the configured default tab is DRAWING, and a usage
            // statistic is logged.
            if (!this.NeedToStartupInDrawTab(this.dtj.GetType(), this.GetJaw().DigitalImpressionScan, ReconstructionTypeCollection.Inlays.Contains(this.CurrentTooth.ReconstructionType), this.CurrentTooth.ReconstructionType == ReconstructionType.Veneer))
            {
                this.btnDetect.IsChecked = true;
            }
            else
            {
                this.btnCorrectDraw.IsChecked = true;
                if (Config.ApplicationSettings.PreparationMarginDefaultTab == PreparationMarginProcessor.DefaultTab.DRAWING)
                {
                    this.buttonFreeDraw.IsChecked = true;
                }
                SolverenAppInfo.StatisticsLogUsage("MarginDefinitionStartInFreedraw_ForType_" + this.dtj.DetermineGenerateToothPartType(this.CurrentTooth).ToString());
            }
            // The magnetic choice remembered in a static field, shared by all instances, overrides
            // the tool. If it was true and a closed curve with more than two points exists,
            // closed-curve editing is selected. If it was true and magnetic drawing is possible,
            // feature line is chosen. Otherwise plain free draw is used, but only when there is no
            // valid closed interface.
            if (Config.ApplicationSettings.PreparationMarginRememberMagnetic && PreparationMarginProcessorControl._PreparationMarginLastUsedMagnetic != null)
            {
                if (this.DrawInterfaceFreeClosed != null && this.DrawInterfaceFreeClosed.PointCount > 2 && PreparationMarginProcessorControl._PreparationMarginLastUsedMagnetic.GetValueOrDefault())
                {
                    this.buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree = new bool?(true);
                    this.buttonFreeDrawClosed.IsEnabled = true;
                    this.buttonFreeDrawClosed.IsChecked = true;
                }
                else if (PreparationMarginProcessorControl._PreparationMarginLastUsedMagnetic.Value && this.IsMagneticPossible)
                {
                    this.buttonFreedrawByFeatureLine.IsChecked = true;
                }
                else if (!this.HasValidDrawnClosedInterface)
                {
                    this.buttonFreeDraw.IsChecked = true;
                }
            }
            this.UpdateAcceptDrawingChangeVisibility();
            this.UpdateAcceptEnabled();
            // When the jaw reports imported implant planning with precise registration as true,
            // the correction-draw tab opens and accepting is enabled at once; null or false
            // changes nothing.
            if (this.dtj != null && this.dtj.GetJaw() != null)
            {
                bool? hasImportedImplantPlanningInformationWithPreciseRegistration = this.dtj.GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration;
                if (hasImportedImplantPlanningInformationWithPreciseRegistration != null)
                {
                    hasImportedImplantPlanningInformationWithPreciseRegistration = this.dtj.GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration;
                    if (hasImportedImplantPlanningInformationWithPreciseRegistration.Value)
                    {
                        this.btnCorrectDraw.IsChecked = true;
                        this.AcceptEnabled = true;
                    }
                }
            }
            // The AI-margin warning needs both settings on and dtj reporting that an AI-imported
            // margin was used. The tooth must also have a DesignFinishLinesFromAI part and a
            // margin or closed curve. The session event includes the tooth number.
            if (Config.ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAI && Config.ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIWarnUser
                && this.dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault(false))
            {
                Tooth currentTooth = this.CurrentTooth;
                if ((currentTooth?[ToothPartType.DesignFinishLinesFromAI]) != null)
                {
                    if (this.PreparationMargin != null || this.DrawInterfaceFreeClosed != null)
                    {
                        ErrorReporting.AddSessionEvent($"PreparationMarginAskImportedMarginFromAIWarnUser(Tooth={this.CurrentTooth.ToothNumber})");
                        SolverenNotification.Show(ConfigBase.Translation["PreparationMarginAskImportedMarginFromAIWarnUser"], this.Title, "PreparationMarginAIImportInfo.Icon",true);
                        SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.WarnUser");
                    }
                }
            }

            // The event is static, so remove-then-add keeps exactly one subscription of this
            // instance across repeated calls.
            RenderEffectProvider.OnRenderEffectProviderUpdatedPart -= this.RenderEffectProvider_OnRenderEffectProviderUpdatedPart;
            RenderEffectProvider.OnRenderEffectProviderUpdatedPart += this.RenderEffectProvider_OnRenderEffectProviderUpdatedPart;
            if (!PreparationMarginProcessorControl._autoAcceptImportedMargin.GetValueOrDefault() && !PreparationMarginProcessorControl._postponeVisibilityBackup)
            {
                this.UpdateTransparencyAndVisibilityFlag();
            }
            if (this.CurrentTooth != null)
            {
                // Only bottom parts that are still visible are recorded and hidden; already hidden
                // ones are not saved again.
                using (List<ToothPart>.Enumerator enumerator = this.CurrentTooth.GetAllPartsByType(ToothPartTypeCollection.Bottoms).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ToothPart toothPart = enumerator.Current;
                        if (toothPart.Visible)
                        {
                            this.SaveVisibilityFlag(toothPart, false);
                            toothPart.Visible = false;
                        }
                    }
                }
            }
            // Up/down hotkeys are registered only when the up/down editing is not hidden and dtj
            // is not a waxup bottom processor. The numpad and main-keyboard plus keys share one
            // command, and both minus keys share another.
            if (!Config.ApplicationSettings.PreparationMarginHideUpDown && !(this.dtj is WaxupBottomMarginProcessor))
            {
                this.buttonFreeDrawClosed.ToolTip = ConfigBase.Translation["PreparationMarginProcessor.EditWithMoveUpDown.ToolTip"];
                RelayCommand command = new RelayCommand(new Action<object>(this.executeButtonMoveUpBySlider_Click), new Predicate<object>(this.canExecuteButtonMoveUpBySlider_Click));
                RelayCommand command2 = new RelayCommand(new Action<object>(this.executeButtonMoveDownBySlider_Click), new Predicate<object>(this.canExecuteButtonMoveDownBySlider_Click));
                this.RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.Add,
                    TargetControl = this.buttonMoveUpBySlider,
                    HotkeyCommand = command
                });
                this.RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.Subtract,
                    TargetControl = this.buttonMoveDownBySlider,
                    HotkeyCommand = command2
                });
                this.RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.OemPlus,
                    TargetControl = this.buttonMoveUpBySlider,
                    HotkeyCommand = command
                });
                this.RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.OemMinus,
                    TargetControl = this.buttonMoveDownBySlider,
                    HotkeyCommand = command2
                });
            }
            // Digit keys 1 to 5 map to the detect tab, closed-curve editing, feature-line drawing,
            // free draw and repair; keys 1 and 5 carry no command, only a target control.
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.D1,
                TargetControl = this.btnDetect
            });
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.D2,
                TargetControl = this.buttonFreeDrawClosed,
                HotkeyCommand = new RelayCommand(new Action<object>(this.executeButtonFreeDrawClosed_Click), new Predicate<object>(this.canExecuteButtonFreeDrawClosed_Click))
            });
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.D3,
                TargetControl = this.buttonFreedrawByFeatureLine,
                HotkeyCommand = new RelayCommand(new Action<object>(this.executeButtonFreedrawByFeatureLine_Click), new Predicate<object>(this.canExecuteButtonFreedrawByFeatureLine_Click))
            });
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.D4,
                TargetControl = this.buttonFreeDraw,
                HotkeyCommand = new RelayCommand(new Action<object>(this.executeButtonFreeDraw_Click))
            });
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.D5,
                TargetControl = this.btnRepair
            });
            // Ctrl+X is registered twice, once for each clear button, each with its own
            // can-execute predicate.
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.X,
                Modifiers = ModifierKeys.Control,
                TargetControl = this.clearButton,
                HotkeyCommand = new RelayCommand(new Action<object>(this.executeClearButton_Click), new Predicate<object>(this.canExecuteClearButton_Click))
            });
            this.RegisterHotkey(new HotkeyDefinition
            {
                Key = Key.X,
                Modifiers = ModifierKeys.Control,
                TargetControl = this.clearButtonFree,
                HotkeyCommand = new RelayCommand(new Action<object>(this.executeClearButtonFree_Click), new Predicate<object>(this.canExecuteClearButtonFree_Click))
            });
            // Sliders are configured only on a first attach, not when the control is reattached;
            // the repaired-scan snapshot below follows the same rule.
            if (!this.m_isReattached)
            {
                this.ConfigureSliders();
            }
            // _prepared is set before the auto-accept check. When auto-accept applies, dtj is
            // marked as accepted automatically and AutoNextAfterPrepare is set. The early return
            // then skips the subgingiva restore, the property notifications and the image update.
            this._prepared = true;
            if (this.IsAutoAcceptMarginsCase(true))
            {
                this.dtj.AcceptedAutomatically = true;
                this.AutoNextAfterPrepare = true;
                return;
            }
            else if ((this.dtj).GetType() == typeof(PreparationMarginProcessor) && Config.ApplicationSettings.PreparationMarginDetectionUserHasToClickActionButtonToEnableAction && (this.DrawInterfaceFreeClosed == null || this.DrawInterfaceFreeClosed.PointCount <= 2) && (this.PreparationMargin == null || this.PreparationMargin.PointCount == 0))
            {
                this._userHasToClickActionButtonToExecuteAnyAction = true;
                if (this.IsMagneticPossible)
                {
                    this.buttonFreedrawByFeatureLine.IsChecked = true;
                }
                else
                {
                    this.buttonFreeDraw.IsChecked = true;
                }
                this.addPoint.IsChecked = false;

                if (Config.ApplicationSettings.TouchScreenOneFingerRotationModeShowButton)
                {
                    this.IDentalCADWindow.UpdateTouchScreenOneFingerRotationModeButton(true);
                    this._forceSwitchTo3FingerMode = true;
                }
            }
            this.isPreparingControl = false;
            // The last subgingiva choice, kept in a static field, is restored only while switching
            // is allowed; the three notifications that follow refresh the bindings for these
            // properties.
            if (PreparationMarginProcessorControl._PreparationMarginLastUsedSubgingiva != null && this.SubgingivaAllowSwitchEnabled)
            {
                this.PreparationMarginUnderGingiva = PreparationMarginProcessorControl._PreparationMarginLastUsedSubgingiva.Value;
            }
            if (!this.m_isReattached)
            {
                this._PartWasAlreadyRepairedScanOnPrepare = this.PartIsRepairedScan;
            }
            this.RaisePropertyChanged("PreparationMarginUnderGingiva");
            this.RaisePropertyChanged("SubgingivaAllowSwitchEnabled");
            this.RaisePropertyChanged("PreparationMarginRepairEnabled");
            if (Config.ApplicationSettings.ScanDataAdditionalImageViewerShowMode != ScanDataAdditionalImageHelper.ShowMode.Never)
            {
                // The image viewer update is queued at Background priority and not awaited, so it
                // runs after higher-priority dispatcher work, after this method has returned.
                base.Dispatcher.BeginInvoke(new Func<Task>(this.updateImageIfPossible), DispatcherPriority.Background, Array.Empty<object>());
            }
        }
    }
}
