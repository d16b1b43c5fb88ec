/*
 * Handles the editing side of the preparation margin step: turning the drawn or detected margin
 * into a tooth part, starting, stopping and tearing down the margin detector, and clearing or
 * rejecting the margin. It also builds the marker mesh, which is the area around the margin cut
 * out of Part, and sets the crest-line render effect on that marker or on Part. The methods share
 * the detector, dtj, Part, MarkerPart, PreparationMargin and the open (m_DrawInterfaceFree) and
 * closed (DrawInterfaceFreeClosed) free-draw curves. Reject must run last because it cancels the
 * detector, unhooks the mouse, undoes the action, disposes the control and nulls dtj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.ComponentModel;

using DentalConfig;
using DentalData;
using DentalProcessors;
using DentalGUIHelper;
using DentalHelperLib;
using DentalBaseDotNet;
using SolverenLibShared.Diagnostics;

namespace DentalProcessorControls
{
    public partial class PreparationMarginProcessorControl : IProcessorControl
    {
        private async void applyMarginButton_Click(object sender, RoutedEventArgs e)
        {
            if (dtj == null)
            {
                return;
            }

            // The HourGlassHolder is disposed only after the await and the error notification
            // finish, so the busy cursor covers the whole tooth-part generation. A false result
            // shows the GenerateToothPartFailed notification instead of throwing.
            using (new HourGlassHolder())
            {
                bool success = await GenerateToothPart();
                
                if (!success)
                {
                    SolverenNotification.Show("GenerateToothPartFailed", Title, MessageBoxImage.Error, true);
                }
            }
        }

        /// <summary>
        /// Cancels the detector and, when asked or when cancelling keeps failing, disposes it and
        /// nulls the field. With disposeDetector false, cancel is retried up to 10 times in a row
        /// with no delay. If every try returns CODE_BUSY, the tenth try disposes the detector
        /// anyway. With disposeDetector true, the events are unhooked first and cancel is tried
        /// once. If that single try returns busy, the loop disposes at once (i == 0 is the last
        /// attempt). Otherwise the block after the loop disposes.
        /// </summary>
        protected void CleanupDetector(bool disposeDetector)
        {
            if (detector != null)
            {
                if (disposeDetector)
                {
                    // The completion and progress handlers are removed before disposal so a late
                    // callback from the detector cannot reach this control.
                    detector.VisualizeFeatureLineDetection = false;
                    detector.OnSearchCompleted -= featureLineWorker_RunWorkerCompleted;
                    detector.OnProgressChanged -= Detector_OnProgressChanged;
                }
                int attempts = disposeDetector ? 1 : 10;
                for (int i = 0; i < attempts; i++)
                {
                    // Any result other than CODE_BUSY counts as a finished cancel. The detector is
                    // then kept unless disposeDetector asks for disposal below.
                    if (detector.CancelDetection() != RetVal.CODE_BUSY)
                    {
                        break;
                    }

                    if (i == attempts - 1)
                    {
                        try
                        {
                            detector.Dispose();
                            detector = null;
                            // Once the detector field is null, the open free-draw curve is
                            // switched to no detector when feature-line forecasting is on, so both
                            // stay consistent.
                            if (PreparationMarginForecaseNextSegmentByFeatureLine)
                            {
                                if (m_DrawInterfaceFree != null)
                                {
                                    m_DrawInterfaceFree.SetPreparationMarginDetectorNone();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The field is nulled even when Dispose throws, so no later call
                            // reuses a half-disposed detector.
                            detector = null;
                            ErrorReporting.HandleException(new Exception("MarginDetectorCancelTimeoutThenCrash", e), true);
                        }
                    }
                }

                // This runs only when the cancel loop broke early, because the loop's own disposal
                // already leaves detector null.
                if (disposeDetector && detector != null)
                {
                    try
                    {
                        detector.Dispose();
                        detector = null;
                        if (PreparationMarginForecaseNextSegmentByFeatureLine)
                        {
                            if (m_DrawInterfaceFree != null)
                            {
                                m_DrawInterfaceFree.SetPreparationMarginDetectorNone();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        detector = null;
                        ErrorReporting.HandleException(new Exception("MarginDetectorDisposeCrash", e), false);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook that a derived control can override.
        /// </summary>
        public virtual void OnAcceptBeforeDispose()
        {
        }

        /// <summary>
        /// Copies the repair-tool slider settings into dtj as construction parameters for
        /// CurrentTooth, and does nothing when margin repair is off. Each slider value is checked
        /// on its own. An invalid value raises a trace assertion and skips only that parameter, so
        /// the other parameters are still written.
        /// </summary>
        void SetConstructionParamsForRepairTool()
        {
            if (!PreparationMarginRepairEnabled)
            {
                return;
            }

            // Smoothing is stored as 1 when on and 0 when off.
            dtj.SetConstructionParam(CurrentTooth, ConstructionParam.PreparationMarginRepairAllowSmoothing, RepairObjectSmoothGeometry ? 1 : 0);
            
            if(IsInvalidValue(PreparationMarginProcessorRepairSliderDragRadius.Value))
            {
                MessagingService.TraceAssert("PreparationMarginProcessorRepairSliderDragRadius is null but should have a value at this point. Please check!");
            }
            else
            {
                dtj.SetConstructionParam(CurrentTooth, ConstructionParam.PreparationMarginRepairDragRadius, PreparationMarginProcessorRepairSliderDragRadius.Value);
            }
            if (IsInvalidValue(PreparationMarginProcessorRepairSliderMeshCuttingDistance.Value))
            {
                MessagingService.TraceAssert("PreparationMarginProcessorRepairSliderMeshCuttingDistance is null but should have a value at this point. Please check!");
            }
            else
            {
                dtj.SetConstructionParam(CurrentTooth, ConstructionParam.PreparationMarginRepairMeshCuttingDistance, PreparationMarginProcessorRepairSliderMeshCuttingDistance.Value);
            }
            if (IsInvalidValue(PreparationMarginProcessorRepairSliderSnapDistance.Value))
            {
                MessagingService.TraceAssert("PreparationMarginProcessorRepairSliderSnapDistance is null but should have a value at this point. Please check!");
            }
            else
            {
                dtj.SetConstructionParam(CurrentTooth, ConstructionParam.PreparationMarginRepairSnapDistance, PreparationMarginProcessorRepairSliderSnapDistance.Value);
            }

            if (IsInvalidValue(PreparationMarginProcessorRepairSliderColorRange.Value))
            {
                MessagingService.TraceAssert("PreparationMarginProcessorRepairSliderColorRange is null but should have a value at this point. Please check!");
                return;
            }
            else
            {
                // The colour-range slider holds an exponent, not a distance.
                // ColormapSliderExponentToDistance turns it into the display threshold, using the
                // configured colour-map interval.
                dtj.SetConstructionParam(CurrentTooth, ConstructionParam.PreparationMarginRepairDisplayThreshold, ColormapSliderExponentToDistance(DentalData.Config.ApplicationSettings.PreparationMarginRepairColorMapInterval, PreparationMarginProcessorRepairSliderColorRange.Value.Value));
            }
        }

        /// <summary>
        /// After a scene save Part is hidden again, so while a marker mesh exists Part stays hidden
        /// outside of saving.
        /// </summary>
        protected override void OnSaveSceneEnd(object sender, EventArgs e)
        {
            if (MarkerPart != null && Part != null)
            {
                Part.Visible = false;
            }
        }

        /// <summary>
        /// Before a scene save, Part's stored visibility flag is restored so that Part is included
        /// in the saved scene.
        /// </summary>
        protected override void OnSaveSceneStart(object sender, EventArgs e)
        {
            if (MarkerPart != null && Part != null)
            {
                RestoreVisibilityFlag(Part);
            }
        }

        /// <summary>
        /// Has an effect only while free draw is active: it re-evaluates the accept button and
        /// forces a redraw. ClearButton_Checked also calls it with null arguments.
        /// </summary>
        private void buttonFreeDraw_Cancel(object sender, RoutedEventArgs e)
        {
            if (FreeDrawActivated)
            {
                UpdateAcceptEnabled();
                GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Returns false and leaves everything in place only when the user answers No to the abort
        /// question. Otherwise it tears down the step and returns true.
        /// </summary>
        public override bool Reject()
        {
            // The question is asked only inside a wizard past its first step, after the margin was
            // accepted automatically more than once, when the user has not interrupted
            // auto-accept, and when going back is allowed and not triggered by a reattach.
            if(IsInsideWizard && !WizardJustStarted && dtj.AcceptedAutomatically &&!_UserBreakOfAutoAccept && !WizardCantGoBack && !AutoBackAfterReattach && dtj.AcceptedAutomaticallyCount > 1)
            {
                MessageBoxResult res = SolverenMessageBox.Show(ConfigBase.Translation["PreparationMarginProcessor.Abort.Description"], ConfigBase.Translation["PreparationMarginProcessor.Abort.Title"], MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.No)
                {
                    return false;
                }
            }
            // A soft cancel comes first, before the draw interfaces and render state are torn
            // down. The detector is disposed later by CleanupDetector(true).
            CleanupDetector(false);
            RestoreTransparencyAndMouseColliderFlag();
            TemporaryDisableDistanceToAntagonist(false);
            DestroyDrawInterfaces(false, true, false);
            if (DrawInterfaceFreeClosed != null)
            {
                // The closed curve is removed from the undo/redo information before it is
                // disposed, so no undo entry is left pointing at a disposed curve.
                if (m_UndoRedoControlInformationForFreeDrawClosed != null)
                {
                    m_UndoRedoControlInformationForFreeDrawClosed.RemovePart(DrawInterfaceFreeClosed);
                }
                DrawInterfaceFreeClosed.Dispose();
                DrawInterfaceFreeClosed = null;
            }

            ClipViewEnabled = false;

            if (dtj != null)
            {
                if (dtj.m_RepairEditObject != null)
                {
                    // When the repair object is in mesh edit mode, its handlers are detached, it
                    // is put back into spline mode around the margin axis, and its edit mesh is
                    // cleared.
                    if (dtj.m_RepairEditObject.isInMeshEditMode())
                    {
                        deattachRepairEventHandlers();
                        dtj.m_RepairEditObject.setToSplineEditMode(GetPreparationMarginAxisAndUpdateIfNecessary());
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.ModeSpline");
                        dtj.m_RepairEditObject.setEditMesh(null);
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.ClearReject");
                        UpdateAcceptEnabled();
                    }
                }
            }

            MarkerPart = null; // No longer needed
            SetPreparationMarginRenderEffect(false);

            SetPreparationMarginLighting(false);
            AbortOnMouseObject();
            CleanupDetector(true);

            PreparationMargin = null;

            // Records whether margin and tab were left unchanged, using the flag that
            // StartButton_Checked clears, and resets the auto-accept counter.
            _autoRejectImportedMargin = _MarginAndTabUnchanged;
            _autoAcceptedCount = 0;

            if (dtj != null)
            {
                // The action is undone while dtj is still set. The control is then disposed, and
                // dtj is nulled last so that nothing after this point uses it.
                dtj.UndoAction();
            }

            this.Dispose();
            dtj = null;
            return true;
        }

        /// <summary>
        /// Reapplies the margin render effect only when the updated part is the current Part, a
        /// processor exists, and a marker mesh is present.
        /// </summary>
        private void RenderEffectProvider_OnRenderEffectProviderUpdatedPart(ToothPart tp)
        {
            if (tp != null)
            {
                if (Processor != null)
                {
                    if (MarkerPart != null)
                    {
                        if (tp == Part)
                        {
                            SetPreparationMarginRenderEffect(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the crest-line render parameter on the marker mesh, or on Part when the marker is
        /// missing or has no triangles. Nothing happens when neither has triangles or when
        /// SollaDorSupported is false. A null Part forces the effect off.
        /// </summary>
        public void SetPreparationMarginRenderEffect(bool onOff)
        {
            if (Part == null)
            {
                onOff = false;
            }
            ViewerObject vo = MarkerPart;
            if (vo == null || vo.TriangleCount == 0)
            {
                vo = Part;
            }
            if (vo == null || vo.TriangleCount == 0)
            {
                return;
            }

            if (DentalProcessorDLL.SollaDorSupported == false)
            {
                return;
            }

            // Value 2 is the fallback for margin types the switch does not list.
            int value = 2; // crest

            if (onOff)
            {
                if (MarkerPart != null && MarkerPart != Part)
                {
                    MarkerPart.SetRenderEffectFrom(Part, true);
                }
                // Without a detector the type is taken as BevelOne, so the value becomes 1. For
                // example, a Collar detector gives 2 and a SquareChamfer detector gives 3.
                PreparationMarginType t = PreparationMarginType.BevelOne;
                if (detector != null)
                {
                    t = detector.PreparationMarginType;
                }
                switch (t)
                {
                    case PreparationMarginType.BevelBoth:
                    case PreparationMarginType.BevelOne:
                    case PreparationMarginType.CurvedBoth:
                    case PreparationMarginType.CurvedOne:
                        value = 1; // upper
                        break;
                    case PreparationMarginType.Collar:
                        value = 2; // crest
                        break;
                    case PreparationMarginType.SquareChamfer:
                        value = 3; // chamfer
                        break;
                }
            }
            else
            {
                // Turning the effect off removes the marker's copied effect (when it is a separate
                // object) and writes 0 as the parameter.
                if (MarkerPart != null && MarkerPart != Part)
                {
                    MarkerPart.SetRenderEffect(null);
                }
                value = 0;
            }
            vo.SetRenderEffectParameter("current_crest_line_type", value);
        }

        /// <summary>
        /// Base value is true. A derived control can return false so that CreateMarkerIfNeeded
        /// never extracts a new marker mesh.
        /// </summary>
        protected virtual bool CreateMarkerIfNeeded_AllowExtractCurrentTemporaryDetectionMesh
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Builds MarkerPart, a PreparationMargin-type copy of the detection area around the
        /// current margin, in Part's scene. It returns early when there is no Part or correct-draw
        /// button, during emergence-profile detection, or when neighbour hiding is disabled
        /// completely or already handled by segmentation. A running detection is cancelled before
        /// any marker is built.
        /// </summary>
        void CreateMarkerIfNeeded(bool forceDeleteOldMarker)
        {
            if (Part == null)
            {
                return;
            }
            if (this.btnCorrectDraw == null)
            {
                return;
            }
            if(IsEmergenceProfileDetection)
            {
                return;
            }
            if(HideNeighborsDisabledCompletly)
            {
                return;
            }
            if(HideNeighborsWillWorkPerfectlyDueToSegmentation)
            {
                return;
            }

            if (detector != null)
            {
                if (detector.IsBusy)
                {
                    detector.CancelDetection();
                }
            }
            // A forced rebuild first takes the repair object out of mesh edit mode and drops the
            // old marker. If no margin source is found below, MarkerPart then stays null.
            if (forceDeleteOldMarker)
            {
                if (dtj != null)
                {
                    if (dtj.m_RepairEditObject != null)
                    {
                        if (dtj.m_RepairEditObject.isInMeshEditMode())
                        {
                            dtj.m_RepairEditObject.setToSplineEditMode(GetPreparationMarginAxisAndUpdateIfNecessary());
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.ModeSpline");
                            dtj.m_RepairEditObject.setEditMesh(null);
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.DeleteOld");
                            UpdateAcceptEnabled();
                        }
                    }
                }
                MarkerPart = null;
            }
            if (Part.PartType == ToothPartType.MarginLines && CreateMarkerIfNeeded_AllowExtractCurrentTemporaryDetectionMesh)
            {
                ViewerObject markerMesh = null;
                // The margin source is chosen in priority order, and the first one with data wins:
                // the detector's added vertices, then the closed correct-draw curve with at least
                // 4 points, then the AI margin, then the points of a ready repair object.
                if (detector != null && detector.AddedVertices.Count > 0)
                {
                    markerMesh = detector.ExtractCurrentTemporaryDetectionMesh(PreparationMarginAxis);
                }
                else if (btnCorrectDraw.IsChecked.GetValueOrDefault(false) && DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 3)
                {
                    // by free draw
                    List<Vec3> points = DrawInterfaceFreeClosed.ControlPoints;
                    markerMesh = PreparationMarginDetector.ExtractCurrentTemporaryDetectionMesh(Part, points, PreparationMarginAxis);
                }
                else if(PreparationMargin != null && PreparationMargin.PointCount > 0)
                {
                    // by ai
                    List<Vec3> points = PreparationMargin.PointsGlobal;
                    markerMesh = PreparationMarginDetector.ExtractCurrentTemporaryDetectionMesh(Part, points, PreparationMarginAxis);
                }
                else if (dtj != null && dtj.m_RepairEditObject != null && dtj.m_RepairEditObject.isReady())
                {
                    List<Vec3> points = dtj.m_RepairEditObject.getDataPoints();
                    markerMesh = PreparationMarginDetector.ExtractCurrentTemporaryDetectionMesh(Part, points, PreparationMarginAxis);
                }

                if (markerMesh != null)
                {
                    // The new part copies material, loaded vertex colours, coordinate-system mesh
                    // data and the vertex-colouring flag from Part, so the marker renders like the
                    // mesh it was cut from.
                    ToothPart tmpPart = new ToothPart(ToothPartType.PreparationMargin, Part.Scene);
                    tmpPart.SetObject3D(markerMesh);
                    tmpPart.RenderMaterial = Part.RenderMaterial;
                    tmpPart.SetMeshData_Int("MeshFileLoadedVertexColors", Part.GetMeshData_Int("MeshFileLoadedVertexColors"));
                    DentalProjectImporter.SetMeshDataFromMeshToNewMeshThatIsRelevantForDentalProjectAndCoordinateSystemsAssociations(Part, tmpPart);
                    if (Part.UseVertexColoring)
                    {
                        tmpPart.UseVertexColoring = true;
                    }
                    MarkerPart = tmpPart;
                    if(PeekThroughEnabled)
                    {
                        CreateTextureForPeekThrough();
                    }
                    markerMesh.Dispose();
                }
            }
            // Even when no new mesh was built, an existing marker takes Part's render effect
            // again.
            if (MarkerPart != null && Part != null)
            {
                MarkerPart.SetRenderEffectFrom(Part, true); // always show until ready
            }
        }

        /// <summary>
        /// Starts or continues feature-line detection from the points already placed. It needs a
        /// detector with added vertices and a Part. A detection that is already running is
        /// cancelled first.
        /// </summary>
        private void StartButton_Checked(object sender, RoutedEventArgs e)
        {
            if (detector != null)
            {
                if (detector.IsBusy)
                {
                    detector.CancelDetection();
                }
            }
            if (detector != null && detector.AddedVertices.Count != 0 && Part != null)
            {
                statusTextBlock.Text = ConfigBase.Translation["pleaseWait"];

                // The jaw matrix is applied to the mesh and Part's scene is remembered in
                // m_Viewer, which AbortOnMouseObject and ClearButton_Checked use later.
                Part.ApplyTransformationToMeshUsingJawMatrix();

                m_Viewer = Part.Scene;

                if (DentalData.Config.ApplicationSettings.PreparationMarginSegmentAndHideNeighbors)
                {
                    CreateMarkerIfNeeded(true);
                }

                stopButton.IsEnabled = true;
                startButton.IsEnabled = false;

                UpdateUIAfterPreprationMarginChange(detector.AddedVertices);

                // Only an explicit false drops the current PreparationMargin; a null flag counts
                // as true and keeps it.
                if (!AutoDisposePreparationMargin.GetValueOrDefault(true))
                {
                    PreparationMargin = null;
                    AutoDisposePreparationMargin = null;
                }

                detector.StartOrContinueDetection();
                Button_Status();
                SetPreparationMarginRenderEffect(true);
            }
            // Any press of the start button marks margin and tab as changed, even when detection
            // did not start. Reject later reads this flag.
            _MarginAndTabUnchanged = false;
        }

        /// <summary>
        /// Re-imports the AI margin, passing null to the handler, then refreshes the buttons.
        /// </summary>
        private async void resetToAIMarginButton_Click(object sender, RoutedEventArgs e)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.ResetToAIMargin");
            await ImportedMarginFromAIHandler(null);
            Button_Status();
        }

        /// <summary>
        /// Cancels detection. A failure is reported and shown to the user rather than thrown.
        /// </summary>
        private void StopButton_Checked(object sender, RoutedEventArgs e)
        {
            if (detector != null)
            {
                try
                {
                    detector.CancelDetection();

                    Button_Status();
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex);
                    SolverenMessageBox.Show("Error: " + ex);
                }
            }

            // When neither add nor remove mode is selected after stopping, add mode is selected so
            // that one point mode is always active.
            if (addPoint.IsChecked.GetValueOrDefault(false) == false)
            {
                if (removePoint.IsChecked.GetValueOrDefault(false) == false)
                {
                    addPoint.IsChecked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Asks before clearing. The AI margin re-import is allowed only when a real event
        /// triggered this, that is, when sender is not null.
        /// </summary>
        protected void clearButtonFree_Checked(object sender, RoutedEventArgs e)
        {
            clearFreedrawNow(true, sender != null);
        }

        /// <summary>
        /// Clears the open free-draw curve if free draw is active or no closed curve has points.
        /// Otherwise it clears the closed curve, and asks first when allowAskUser is true.
        /// Cancelling that question returns before anything changes.
        /// </summary>
        void clearFreedrawNow(bool allowAskUser, bool allowImportedMarginFromAIHandler)
        {
            bool freeDrawCleared = false;
            // just remove the m_DrawInterfaceFree
            if (FreeDrawActivated || DrawInterfaceFreeClosed == null || DrawInterfaceFreeClosed.PointCount == 0)
            {
                if (m_DrawInterfaceFree != null)
                {
                    if (m_DrawInterfaceFree.PointCount > 0)
                    {
                        m_DrawInterfaceFree.Backup_StoreData(true); // this must be done before the clear otherwise it won't delete curve points
                        m_DrawInterfaceFree.ClearControlPoints();
                        m_DrawInterfaceFree.Viewer.EnforceDrawNow();
                        m_clearedFreeDraw = true;
                        Button_Status();
                        freeDrawCleared = true;
                    }
                }
            }

            // The closed curve is cleared only when the open curve was not, so one click clears at
            // most one of the two.
            if(!freeDrawCleared && DrawInterfaceFreeClosed != null)
            {
                if (DrawInterfaceFreeClosed.PointCount > 0)
                {
                    if (allowAskUser)
                    {
                        MessageBoxResult res = SolverenMessageBox.Show(ConfigBase.Translation["ClearMarginQuestion"], ConfigBase.Translation["ClearMargin"], MessageBoxButton.OKCancel, MessageBoxImage.Question);
                        if (res == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }

                    DrawInterfaceFreeClosed.Backup_StoreData(true);
                    DrawInterfaceFreeClosed.ClearControlPoints();
                    // When an earlier switch to the closed curve disabled the feature-line button,
                    // the flag is reset and a draw mode is checked again. The magnetic
                    // feature-line mode is chosen when possible, plain free draw otherwise.
                    if (buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree.GetValueOrDefault(false))
                    {
                        buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree = null;
                        if(IsMagneticPossible)
                        {
                            buttonFreedrawByFeatureLine.IsChecked = true;
                        }
                        else
                        {
                            buttonFreeDraw.IsChecked = true;
                        }
                    }
                    DrawInterfaceFreeClosed.Viewer.EnforceDrawNow();
                    Button_Status();

                    if (IsMagneticPossible)
                    {
                        buttonFreedrawByFeatureLine.IsChecked = true;
                    }
                    else
                    {
                        buttonFreeDraw.IsChecked = true;
                    }

                    m_clearedFreeDraw = true;
                }
            }
            
            // On every path except a cancelled question, the closed-curve button ends up unchecked
            // and disabled.
            buttonFreeDrawClosed.IsChecked = false;
            buttonFreeDrawClosed.IsEnabled = false;

            if (allowImportedMarginFromAIHandler && DentalData.Config.ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAI && DentalData.Config.ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIWhileInMarginDetection &&
                CurrentTooth != null && CurrentTooth[ToothPartType.ImportedMarginFromAI] != null && !dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault(false))
            {
                // The AI margin import is queued at Background priority, so it runs after the
                // current clearing and input handling. It is offered only once per dtj, while
                // ImportedMarginFromAIWasUsed is not true.
                this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    await ImportedMarginFromAIHandler(true);
                }),System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Resets margin detection completely. The detector is disposed and created again, the AI
        /// margin is dropped, and the closed curve and repair object are cleared. An exception
        /// while resetting the detector is reported and shown, and the rest of the reset still
        /// runs.
        /// </summary>
        protected void ClearButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CleanupDetector(true);
                PreparationMargin = null;
                if (PreparationMarginForecaseNextSegmentByFeatureLine)
                {
                    if (m_DrawInterfaceFree != null)
                    {
                        m_DrawInterfaceFree.SetPreparationMarginDetectorNone();
                    }
                }
                if (dtj != null)
                {
                    // The usage log key includes the kind of tooth part that dtj would generate
                    // for the current tooth.
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MarginDefinitionClearButton_" + this.dtj.DetermineGenerateToothPartType(this.CurrentTooth).ToString());
                }
                InitDetector();
                statusTextBlock.Text = ConfigBase.Translation["PreparationMarginProcessor.needInput"];
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show("Error: " + ex);
            }
            buttonFreeDraw_Cancel(null, null);
            if (DrawInterfaceFreeClosed != null)
            {
                DrawInterfaceFreeClosed.ClearControlPoints();
                if (buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree.GetValueOrDefault(false))
                {
                    buttonFreedrawByFeatureLine_Disabled_by_SetDrawInterfacedClosedFromDrawInterfaceFree = null;
                    if(IsMagneticPossible)
                    {
                        buttonFreedrawByFeatureLine.IsChecked = true;
                    }
                    else
                    {
                        buttonFreeDraw.IsChecked = true;
                    } 
                }
            }
            clearRepairObject(false);

            // m_firstRun makes the next detection start from scratch.
            m_firstRun = true; // now we need to start from scratch

            // With the marker dropped, the render effect below is set on Part itself, if Part has
            // triangles.
            MarkerPart = null;
            SetPreparationMarginRenderEffect(true);
            Button_Status();
            addPoint.IsChecked = true;

            buttonFreeDrawClosed.IsChecked = false;
            buttonFreeDrawClosed.IsEnabled = false;

            if (m_Viewer != null)
            {
                m_Viewer.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Entering add mode clears the need to click the action button first, switches to
        /// three-finger mode when that is forced, and labels the touch buttons for delete and move.
        /// </summary>
        private void AddPoint_Checked(object sender, RoutedEventArgs e)
        {
            _userHasToClickActionButtonToExecuteAnyAction = false;
            if (_forceSwitchTo3FingerMode == true)
            {
                ExecuteSwitchTo3FingerMode();
            }
            UpdateTouchScreenButtonToCustomStates(true, "PreparationMargin.TouchScreenButtonDeletePoint", "PreparationMargin.TouchScreenButtonMovePoint");
            Button_Status();
        }

        /// <summary>
        /// Remove mode turns the custom touch-screen button states off, with an empty label.
        /// </summary>
        private void RemovePoint_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTouchScreenButtonToCustomStates(false, "");
            Button_Status();
        }

        /// <summary>
        /// Detaches all margin mouse handlers from the viewer, the scene and Part, and turns
        /// neighbour hiding off. Nothing happens when dtj or its applicable teeth are null.
        /// </summary>
        private void AbortOnMouseObject()
        {
            if (dtj == null || dtj.ApplicableTeeth == null) return;

            if (m_Viewer != null)
            {
                m_Viewer.MouseMove -= m_Viewer_MouseMove;
                m_Viewer.MouseDoubleClick -= scene_MouseDoubleClick;
            }

            if (Part != null)
            {
                AttachOrDetatchPartSpecificMouseEvents(false);
                Part.Scene.MouseMove -= m_Viewer_MouseMove;
                // Neighbour hiding is reset unless segmentation already handles it while hiding is
                // still enabled.
                if (!HideNeighborsWillWorkPerfectlyDueToSegmentation || this.HideNeighborsDisabledCompletly)
                {
                    // When the box is checked, unchecking it triggers the reset. When it is
                    // already clear, the unchecked handler is called directly, so the reset runs
                    // in both cases.
                    if (checkBoxHideNeighbors.IsChecked.GetValueOrDefault(false))
                    {
                        checkBoxHideNeighbors.IsChecked = false;
                    }
                    else
                    {
                        checkBoxHideNeighbors_Unchecked(null,null);
                    }
                }
            }
        }
        protected void AttachOrDetatchPartSpecificMouseEvents(bool attach)
        {
            if (Part == null)
            {
                return;
            }

            // The handlers are always removed first. Removing a handler that was never added does
            // nothing in C#, so repeated attach calls never subscribe twice, and detach is simply
            // this removal.
            Part.OnMouseUpObject -= Part_OnMouseUpObject;
            Part.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
            if (attach)
            {
                Part.OnMouseUpObject += Part_OnMouseUpObject;
                Part.OnMouseMoveOverObject += part_OnMouseMoveOverObject;
            }
        }
    }
}
