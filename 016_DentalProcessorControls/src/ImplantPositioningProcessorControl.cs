/*
 * Part of the implant positioning control. It writes the current tooth or anchor pin selection to
 * the session log, and it asserts that the tooth entries agree with each tooth's surgical guide
 * configuration. It also sets up an implant planning view when one opens and passes
 * safety-distance slider values to the processor. Its largest job is freeform movement of implants
 * and anchor pins: each relative step matrix is carried to widgets, helper objects, bone-level
 * visuals and panoramic meshes, and then collision detection runs. The handlers share the
 * processor, CurrentTooth, CurrentlySelectedAnchorPinEntry, the widget helpers, _dirtyMeshes and
 * voRotationPoint.
 */
#nullable enable

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalData.SurgicalGuide;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessors;
using DentalProcessors.Models.Interface.Services;
using static EnumerableExtensions.EnumerableExtensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows;


namespace DentalProcessorControls
{
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        /// <summary>
        /// Log the current tooth selection
        /// </summary>
        /// <param name="ct"></param>
        public void AddSessionEventAboutCurrentToothSelection(ImplantPlanning.ImplantPositioningProcessorControlToothEntry ct)
        {
            // A null entry logs nothing at all, not even the tooth header line.
            if (ct == null)
                return;

            // One try block covers every log line. If any getter or FormatSignatureInfo throws,
            // the lines already written stay in the log and a single failure line follows them.
            try
            {
                // A missing tooth gives the header with an empty number, because the
                // null-conditional yields null inside the interpolation.
                ErrorReporting.AddSessionEvent($"[IPP] #Tooth: {ct.Tooth?.ToothNumber}");

                // The variable info is reused for each part. When a config is null, its descriptor
                // is null and string concatenation renders it as empty, so the line still appears
                // with only its label.
                var info = ct.ImplantConfig?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("Implant: " + ct.ImplantConfig?.CAMDescriptorForSelected + FormatSignatureInfo(info));

                info = ct.ProstheticConfig?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("Abutment: " + ct.ProstheticConfig?.CAMDescriptorForSelected + FormatSignatureInfo(info));

                info = ct.SuperStructureConfig?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("Cap: " + ct.SuperStructureConfig?.CAMDescriptorForSelected + FormatSignatureInfo(info));

                // Sleeve, kit and protocol read their signature through GenericLibraryEntrySource.
                // Implant, abutment and cap read it from the config directly.
                info = ct.SleeveConfig?.GenericLibraryEntrySource?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("Sleeve: " + ct.SleeveConfig?.CAMDescriptorForSelected + FormatSignatureInfo(info));

                info = ct.KitConfig?.GenericLibraryEntrySource?.RequiredInfoSignatureCached;
                // The kit is labelled by its display information, not by a CAM descriptor as the
                // other parts are.
                ErrorReporting.AddSessionEvent("Kit: " + ct.KitConfig?.KeywordAndDisplayInformation?.DisplayInformation + FormatSignatureInfo(info));

                info = ct.DrillProtocolConfig?.GenericLibraryEntrySource?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("Protocol: " + ct.DrillProtocolConfig?.DisplayInformationDescriptorForSelected + FormatSignatureInfo(info));
            }
            catch (Exception)
            {
                // The exception is swallowed, so a failure never reaches the caller. The log may
                // then hold a partial selection followed by this line.
                ErrorReporting.AddSessionEvent($"Failed to log current tooth selection");
            }
        }

        /// <summary>
        /// Log the current anchor pin selection
        /// </summary>
        /// <param name="ap"></param>
        public void AddSessionEventAboutCurrentAnchorPin(ImplantPlanning.ImplantPositioningProcessorControlAnchorPinEntry ap)
        {
            // Unlike the tooth method, a null entry is not rejected. It is logged as an anchor pin
            // header with an empty index.
            try
            {
                ErrorReporting.AddSessionEvent($"[IPP]: #AnchorPin: {ap?.CurrentAnchorPin?.PinIndex}");

                var info = ap?.AnchorPinConfig?.RequiredInfoSignatureCached;
                ErrorReporting.AddSessionEvent("AnchorPin: " + ap?.AnchorPinConfig?.CAMDescriptorForSelected + FormatSignatureInfo(info));
            }
            catch (Exception)
            {
                ErrorReporting.AddSessionEvent($"Failed to log current anchor pin selection");
            }
        }


        /// <summary>
        /// Checks consistency of the current tooth selection entries and the actual surgical guide configuration.
        /// </summary>
        private void CheckConsistency()
        {
            // The checks run only when the viewer's CustomerID is zero. For any other value the
            // method returns at once.
            if (DentalBaseDotNet.Viewer.CustomerID != 0)
                return;

            // Every problem is reported with Trace.Assert(false, message) and the loop goes on, so
            // one tooth can report several mismatches.
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                // SingleOrDefault returns null when no entry matches this tooth number and throws
                // when two entries share it.
                ImplantPositioningProcessorControlToothEntry currentToothEntry = ToothEntries.SingleOrDefault(toothEntry => toothEntry.Tooth.ToothNumber == t.ToothNumber);

                SurgicalGuideConfiguration? guideConfiguration = t.SurgicalGuideConfiguration;

                var sleeve = guideConfiguration?.Sleeve;
                var kit = guideConfiguration?.SurgicalKitData;
                var protocol = guideConfiguration?.DrillProtocol;

                // An entry that has a drill protocol must also have both a sleeve and a kit.
                if (currentToothEntry?.DrillProtocolConfig != null)
                    if (currentToothEntry?.SleeveConfig == null || currentToothEntry?.KitConfig == null)
                        Trace.Assert(false, "How can there be a drillprotocol without a sleeve and a kit");

                // A tooth without an implant must have no sleeve, kit or drill protocol in its
                // guide configuration.
                if (!ImplantPlanningHelper.HasImplant(t))
                    if (protocol != null || kit != null || sleeve != null)
                        Trace.Assert(false, "How can there be any surgical parts in the tooth when no implant is set?");

                if (ImplantPlanningHelper.HasImplant(t))
                {
                    PlanningImplant? currentToothImplant = t[ToothPartType.Implant] as PlanningImplant;

                    // The checks on attached objects run only when the jaw's oldest history token
                    // has an engine build of at least 8719.
                    if (GetJaw().JawSceneHistoryTokenOldest.EngineBuild >= 8719)
                    {
                        var vop = currentToothImplant.AttachedObjects;
                        // Reports each attached tooth part that is already a disposed viewer
                        // object.
                        vop.OfType<ToothPart>().Where(ao => ao.IsDisposedViewerObject).ForEach(fao => { Trace.Assert(false, "Disposed viewerobject found: " + fao.PartType.ToString()); });

                        // Each of these four part types may be attached at most once. For example,
                        // two attached Sleeve parts trigger the assert for Sleeve.
                        var l = new List<ToothPartType>() { ToothPartType.ImplantShiftCenter, ToothPartType.Sleeve, ToothPartType.DrillProtocol, ToothPartType.DegenerationVisualization };
                        l.ForEach(tpt =>
                        {
                            if (vop.OfType<ToothPart>().Count(tp => tp.PartType == tpt) > 1)
                                Trace.Assert(false, "How can there be more then one: " + tpt.ToString());
                        });
                    }

                    if (currentToothEntry != null)
                    {
                        // Protocol, kit and sleeve are compared with != and only when the guide
                        // has that part. A null guide part never asserts, even if the entry holds
                        // one.
                        if (protocol != null && protocol != currentToothEntry.DrillProtocolConfig)
                            Trace.Assert(false, $"Drill protocols differ: {currentToothEntry.DrillProtocolConfig?.DisplayInformationDescriptorForSelectedWithoutKeywords} ||| {guideConfiguration.DrillProtocol?.DisplayInformationDescriptorForSelectedWithoutKeywords}");

                        if (kit != null && kit != currentToothEntry.KitConfig)
                            Trace.Assert(false, "Kits differ: " + currentToothEntry.KitConfig?.KeywordAndDisplayInformation + " ||| " + guideConfiguration.SurgicalKitData?.KeywordAndDisplayInformation);

                        if (sleeve != null && sleeve != currentToothEntry.SleeveConfig)
                            Trace.Assert(false, $"Sleeves differ: {currentToothEntry.SleeveConfig?.DisplayInformationDescriptorForSelectedWithoutKeywords} ||| {sleeve?.DisplayInformationDescriptorForSelectedWithoutKeywords}");

                        // The implant check uses ConfigurationEquals and "!= true". A missing
                        // implant config on the tooth therefore asserts too, unlike the three
                        // checks above.
                        if (t?.ImplantConfigs?.ImplantForImplantPlanningConfig?.ConfigurationEquals(currentToothEntry.ImplantConfig) != true)
                            Trace.Assert(false, "Implants differ: " + t?.ImplantConfigs?.ImplantForImplantPlanningConfig?.DisplayInformationDescriptorForSelectedWithoutKeywords + " ||| " + currentToothEntry?.ImplantConfig?.DisplayInformationDescriptorForSelectedWithoutKeywords);
                    }

                    if (protocol != null)
                    {
                        // The cross checks run only when the sleeve carries a drill protocol.
                        // Compatibility is matched by the sleeve's CAM descriptor, the kit
                        // keyword, and the implant's compatibility ID or implant ID. The sleeve
                        // offset must equal the protocol's offset exactly.
                        if (sleeve?.HasDrillProtocol == true)
                        {
                            if (!protocol.CompatibleSleeves.Contains(sleeve.CAMDescriptorForSelected))
                                Trace.Assert(false, "Drill protocol and sleeve not compatible");

                            if (protocol.Kit?.KitKeyword != kit?.KitKeyword)
                                Trace.Assert(false, "Drill protocol and kit not compatible");

                            if (!protocol.CompatibleImplants.Contains(t.ImplantConfigs.ImplantForImplantPlanningConfig.GetCompatibilityIDOrImplantID()))
                                Trace.Assert(false, "Drill protocol and implant not compatible");

                            if (protocol.SleeveOffset != sleeve.PositionOffset)
                                Trace.Assert(false, "Drill protocol and sleeve offset do not match");
                        }
                    }

                    // A tooth and an anchor pin must not be selected at the same time. This is
                    // asserted once for each tooth that has an implant.
                    if (CurrentTooth != null && CurrentlySelectedAnchorPinEntry != null)
                        Trace.Assert(false, "How can there be a tooth a anchor pin selected at the same time?");

                    // A sleeve that is neither universal nor carrying a drill protocol is checked
                    // against the kit keyword and the planned implant.
                    if (sleeve != null && sleeve.IsUniversal != true)
                        if (sleeve.HasDrillProtocol != true)
                            Trace.Assert(sleeve.IsCompatiblToImplant(kit?.KitKeyword, t.ImplantConfigs.ImplantForImplantPlanningConfig), "How can the implant and the surgical components not be compatible?");
                }

                // The focus check passes when the focused object is absent or is the current
                // tooth's implant, and when the focused anchor pin is absent or is the selected
                // entry's pin. A PlanningImplant in focus casts to a null AnchorPin, and the
                // reverse also holds, so only one of the two checks can bind.
                if (!(CurrentTooth is null))
                {
                    var focusedImplant = ImplantPlanningHelper.FocusedImplant as PlanningImplant;
                    if (focusedImplant is null || focusedImplant == CurrentTooth?[ToothPartType.Implant] as PlanningImplant)
                    {
                        var focusedAnchorPin = ImplantPlanningHelper.FocusedImplant as AnchorPin;

                        if (focusedAnchorPin is null || focusedAnchorPin == CurrentlySelectedAnchorPinEntry?.CurrentAnchorPin)
                        {
                            continue;
                        }
                    }

                    Trace.Assert(false, "Focused implant does not match current implant or anchor pin");
                }
            }
        }

        public void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            // Nothing is set up unless both the processor and the opened view exist.
            if (m_processor is null || eventArgs?.ipv is null)
                return;

            AddRemoveProcessorEventsForAllScenes(true);

            AdjustEventsAccordingToProcessorState(CurrentProcessorState);

            // The else belongs to the if, not to the foreach. When template previews exist, each
            // one is added; otherwise only PreviewImplant is added.
            if (_templatePreviews.Count > 0)
                foreach (ToothPart toothPart in _templatePreviews.Keys)
                    AddPreviewToSecondaryView(eventArgs.ipv, toothPart);
            else
                AddPreviewToSecondaryView(eventArgs.ipv, PreviewImplant);

            if (CurrentTooth is not null)
            {
                // Freeforming is enabled according to whether the current tooth has an implant.
                // Single throws unless exactly one visualization mode is selected.
                SetFreeformingSettingsOfImplants(ImplantPlanningHelper.HasImplant(CurrentTooth));
                eventArgs.ipv.SecondaryViewSliceThickness = DentalProcessors.ImplantPositioningProcessor.ImplantPositioningProcessorSliceThickness;
                eventArgs.ipv.SceneSecondary.FreeformButtons = ViewerMouseButtons.Left;
                UpdateInvasivePartVisualizationMode(ImplantVisualizationModes.Single(c => c.IsSelected).VisualizationMode);

                AddImplantWidgets();
            }
            else
            {
                var anchorPin = CurrentlySelectedAnchorPinEntry?.CurrentAnchorPin;
                if (anchorPin is not null)
                {
                    // Otherwise the anchor pin branch runs, and only when a pin is selected. If a
                    // translation widget movement was still flagged as ongoing, the pin's backup
                    // is stored before the flag is cleared.
                    if (RotationWidgetHelper != null)
                        ResetAnchorPinWidgets();

                    if (OcclusalTranslationWidgetHelper != null)
                    {
                        if (OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing == true)
                            anchorPin.Backup_StoreData(true);

                        OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing = false;
                    }

                    ActivateFreeformingForAnchorPin(anchorPin);
                }
            }

            // Bone-level visualisation is reset in both the tooth branch and the anchor pin
            // branch.
            ResetBoneLevelVisualisation();
        }

        public void OnImplantPlanningViewSettingChanged()
        {
            AddImplantWidgets();
        }

        private void ImplantSafetyDistanceValueSlider_Changed(object sender, RoutedEventArgs e)
        {
            if (m_processor is null)
                return;

            // The slider Value is nullable. A null value falls back to the distance stored in the
            // jaw, so the processor always receives a number.
            m_processor.SetSafetyDistanceForImplants(ImplantSafetyDistanceValueSlider.Value ?? GetJaw().ImplantPlanningData.SafetyDistanceInvasiveParts);
        }

        private void AnchorPinSafetyDistanceValueSlider_Changed(object sender, RoutedEventArgs e)
        {
            if (m_processor is null)
                return;

            // Uses the same fallback as the implant slider, this time with the jaw's anchor pin
            // distance.
            m_processor.SetSafetyDistanceForAnchorPins(AnchorPinSafetyDistanceValueSlider.Value ?? GetJaw().ImplantPlanningData.SafetyDistanceAnchorPins);
        }

        private void PositionImplant_OnViewerFreeformMovementBegin(ViewerObject vobj, ref bool cancelFreeforming, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            if (m_processor is null)
                return;

            // Sleeve widgets are removed for any moved object, before the checks below can return
            // early.
            RemoveSleeveWidgets();

            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(vobj);
            if (ipv is null)
                return;

            if (vobj is not PlanningImplant)
                return;

            // The backup is taken on the primary object and only for implants in a secondary view,
            // before any movement step changes the matrix.
            ipv.GetPrimary(vobj).Backup_StoreData(true);
        }

        private void UpdateImplantDependentViewsIfNeeded(ImplantPlanningView sourceIPV)
        {
            // While an axial 2D rotation is running, secondary 2D and panoramic views are left out
            // of the refresh.
            bool axial2DWidgetRotationOngoing = RotationWidgetHelper != null && RotationWidgetHelper.RotationOngoing && RotationWidgetHelper.currentRotationTooth.Value == DentalProcessors.Models.Interface.Services.ILibraryPartRotationHelper.RotationMode.Axial2D;

            // The view where the movement started is skipped. Every other implant-dependent view
            // refreshes its implant focus.
            ImplantPlanningHelper.OpenedImplantPlanningViews.Where(view => view.IsImplantDependent && view != sourceIPV && !(axial2DWidgetRotationOngoing && (view.ImplantPlanningViewType == ImplantPlanningViewType.Secondary2D || view.ImplantPlanningViewType == ImplantPlanningViewType.AnyPanoramic))).ForEach(ipvToUpdate => { ipvToUpdate.UpdateImplantFocus(true, true); });
        }

        private void FreeformMovementImplant(PlanningImplant implant, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            // relativeMatrix is the increment for this single movement step, not an absolute pose.
            if (m_processor is null || Scene is null || implant is null)
                return;

            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(implant);
            Matrix4 transformation = relativeMatrix;

            if (ipv != null)
            {
                // A secondary-view object is swapped for its primary implant. In panoramic views
                // the step is converted into a 3D transformation for that implant.
                implant = ipv.GetPrimary(implant) as PlanningImplant;
                if (ipv.IsPanoramic)
                {
                    transformation = PanoramaMapMesh.GetPanoramaTransformationMatrix(ipv.DicomObject, implant, relativeMatrix);
                }

                // Attached parts receive the implant matrix before it is multiplied below, so this
                // call must stay ahead of that update.
                implant.AttachedObjects.OfType<ToothPart>().Where(tp => !tp.IsDisposedViewerObject).ToList().ForEach(e =>
                {
                    e.ApplyTransformationToMeshRelative(implant.MatrixToWorld);
                });

                // Post-multiplying appends this step to the implant's current world matrix.
                implant.MatrixToWorld = implant.MatrixToWorld * transformation;
            }

            // Any freeform move marks the implant as no longer only initially placed.
            implant.IsOnlyInitiallyPlaced = false;

            // Widgets move with the implant only when neither a rotation nor a prosthetic widget
            // movement is in progress.
            if (RotationWidgetHelper?.RotationOngoing != true && !ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing)
            {
                RotationWidgetHelper?.MoveWidgets(transformation);

                if (ProstheticTranslationWidgetHelper.m_prostheticTranslationWidgets != null)
                    ProstheticTranslationWidgetHelper.m_prostheticTranslationWidgets.ForEach(pair => pair.Value.MatrixToWorld *= transformation);
            }

            // During a rotation the prosthetic translation widget is removed rather than moved.
            if (RotationWidgetHelper != null && RotationWidgetHelper.RotationOngoing && !ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing)
                ProstheticTranslationWidgetHelper.RemoveProstheticWidget();

            ImplantLengthManipulator?.MoveWidget(transformation);

            UpdateImplantDependentViewsIfNeeded(ipv);

            // Helper objects, main-scene bone-level visuals and each view's bone-level indicator
            // all receive the same step. Bone-level visuals in secondary scenes are left out.
            foreach (var h in m_processor.Helping3DObjects)
                h.MatrixToWorld *= transformation;

            foreach (var bl in bonelevelVisualisations)
                if (!ImplantPlanningHelper.IsSecondaryViewScene(bl.Viewer as DentalData.Scene))
                    bl.MatrixToWorld *= transformation;

            ImplantPlanningHelper.OpenedImplantPlanningViews.Where(view => view?.boneLevelIndicator is not null).ToList().ForEach(view =>
            {
                view.boneLevelIndicator.MatrixToWorld *= transformation;
            });
            // Moving the implant requires its panorama-mapped meshes to be rebuilt.
            m_processor.UpdatePanoramaMappedImplantAndSuperstructureMeshes(implant, false, false);

            // The current tooth's sleeve is re-mapped in each open panoramic view, and that view's
            // secondary scene is asked to redraw soon.
            if (CurrentTooth != null && ImplantPlanningHelper.HasSleeve(CurrentTooth))
            {
                foreach (var openedIPV in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    if (openedIPV.IsPanoramic)
                    {
                        PanoramaMapMesh.UpdateTransformedMesh(openedIPV.DicomObject, openedIPV.GetSecondary(CurrentTooth[ToothPartType.Sleeve]), CurrentTooth[ToothPartType.Sleeve], false, false);
                        openedIPV.SceneSecondary.EnforceDrawSoon();
                    }
                }
            }

            // Meshes are marked dirty and the text and direction objects are updated before
            // collision detection, so the detection runs on the final positions.
            _dirtyMeshes = true;
            ImplantPlanningHelper.UpdateImplantTextObject(implant, true);
            ImplantPlanningHelper.UpdateImplantDirectionObjectsInAllSecondaryViews();

            RunCollisionDetection();

            // The debug arrow is created once and then reused. Each step points it 30 units along
            // AxisUp from the implant's center.
            if (Config.ApplicationSettings.ImplantPlanningDebugMode)
            {
                if (_axisOcclusalDebugArrow == null)
                {
                    _axisOcclusalDebugArrow = new ArrowObject(Scene, new LineSegment());
                    _axisOcclusalDebugArrow.SetColorDiffuseAndSpecular(Color.White);
                    _axisOcclusalDebugArrow.ColorAmbient = Color.White;
                    _axisOcclusalDebugArrow.IsAddedToViewer = true;
                    _axisOcclusalDebugArrow.Visible = true;
                }

                _axisOcclusalDebugArrow.Start = implant.GetCenter();
                _axisOcclusalDebugArrow.End = implant.GetCenter() + implant.AxisUp * 30;
            }
        }

        private void FreeformMovementAnchorPin(AnchorPin? pin, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            if (pin is null)
                return;

            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(pin);

            try
            {
                // lockhide is set when no rotation is in progress and is never reset in this
                // method.
                if (RotationWidgetHelper != null && RotationWidgetHelper.RotationOngoing == false)
                    RotationWidgetHelper.lockhide = true;

                Matrix4 trans = relativeMatrix;

                if (ipv != null)
                {
                    pin = ipv.GetPrimary(pin) as AnchorPin;
                    if (ipv.IsPanoramic)
                        trans = PanoramaMapMesh.GetPanoramaTransformationMatrix(ipv.DicomObject, pin, relativeMatrix);
                }

                // The widget the mouse actually dragged is skipped, since it has already moved.
                // Every other translation widget takes the step.
                if (OcclusalTranslationWidgetHelper != null && OcclusalTranslationWidgetHelper.m_prostheticTranslationWidgets != null)
                    foreach (var item in OcclusalTranslationWidgetHelper.m_prostheticTranslationWidgets)
                    {
                        if (item.Value != vobjThatWasOriginallyMovedByMouseIfDifferent)
                            item.Value.MatrixToWorld *= trans;
                    }

                ImplantLengthManipulator?.MoveWidget(trans);
                ImplantPlanningHelper.UpdateAnchorPinTextObject(pin, true);

                // The cast to AnchorPin can yield null, in which case panoramic meshes are not
                // updated.
                if (pin != null)
                {
                    ImplantPlanningHelper.OpenedImplantPlanningViews.Where(e => e.IsPanoramic).ForEach(ipv => { PanoramaMapMesh.UpdateTransformedMesh(ipv.DicomObject, ipv.GetSecondary(pin), pin, true, false); });
                }

                RunCollisionDetection();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is shown in a message box. The view refresh
                // and the rotation-point handling below still run.
                SolverenMessageBox.Show(ex.Message);
            }

            UpdateImplantDependentViewsIfNeeded(ipv);

            // The rotation-point sphere is removed on every step. It is recreated only while Shift
            // is held and no rotation is ongoing.
            if (voRotationPoint != null)
            {
                Scene.RemoveObject(voRotationPoint, true);
                voRotationPoint = null;
            }

            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift && RotationWidgetHelper != null)
                if (!RotationWidgetHelper.RotationOngoing)
                {
                    // The sphere has radius 0.75 and sits at the scene's freeform center point. It
                    // has serialization disabled and takes the control's configured object color.
                    voRotationPoint = new SphereObject(Scene, Scene.FreeformSettings.CenterPoint, 0.75, false);

                    voRotationPoint.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor(nameof(ImplantPositioningProcessorControl) + "Object3DColor"));
                    voRotationPoint.ColorAmbient = Config.ColorParams.GetColor(nameof(ImplantPositioningProcessorControl) + "Object3DColor");
                    voRotationPoint.ColorShininess = 1;
                    voRotationPoint.SerializationDisabled = true;
                    Scene.AddObject(voRotationPoint);
                }
        }
    }
}
