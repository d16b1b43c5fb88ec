/*
 * Handles mouse-driven selection and manual moving of tooth parts in the ortho virtual setup
 * scene, and manages the intermediate steps that record their positions. A left click goes through
 * OnSceneMouseDownObject, which picks a suitable ToothPart under the cursor and checks the jaw,
 * movability and step state. It then updates _selectedObjects and attaches the part to a lazily
 * created AlignmentEditInterface held in _alignControl. Positions go into _currentStep through
 * ApplyTransformations or AddOrUpdateObjectPosition, so callers commit moves before ClearSelection
 * drops the selection. Step commands add, remove or reset steps, and ShowJaw sets visibility,
 * opacity and mouse collision of parts for the chosen jaw.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessorControls.Ortho.Utils;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalHelperLib.Ortho;
using DentalProcessors.Models.Interface;
using System.Diagnostics;

using SolverenMessageBox = global::DentalConfig.SolverenMessageBox;

namespace DentalProcessorControls.Ortho
{
    partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        /// <summary>
        /// Entry point for a left mouse-down on a scene object. It returns early unless a left
        /// click hits a viewer object other than the alignment gizmo while a step is current.
        /// Otherwise it resolves the clicked tooth part and decides whether manual moving and
        /// dragging are allowed. It then updates the selection and the gizmo, records the part's
        /// position in the current step, and in fast-click mode may start a drag at once.
        /// </summary>
        private void OnSceneMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (GetScene() == null ||
                argsMayBeNull == null ||
                argsMayBeNull.ViewerObject == null ||
                GetScene().ObjectsUnderCursorCount == 0 ||
                argsMayBeNull.Button != MouseButtons.Left)
                return;
            // Clicks on the alignment gizmo itself belong to the gizmo's own drag handling, so the
            // selection is left untouched.
            if (_alignControl != null && argsMayBeNull.ViewerObject == _alignControl) return;
            if (GetScene().VisualizeSelectedDisabled) GetScene().VisualizeSelectedDisabled = false;
            // The live mouse state is checked as well as the event's button, so the handler stops
            // if the left button is no longer held at this point.
            if (Control.MouseButtons != MouseButtons.Left) return;

            if (_currentStep == null) return;
            // Passing true asks for a part that is modifiable, or else visible and opaque; see
            // GetFirstClickPartInList for the exact rule.
            var firstClickedPart = GetFirstClickPartInList(argsMayBeNull.ViewerObject.Viewer.ObjectsUnderCursor, true);

            if (firstClickedPart != null) // clicked an object
            {
                // Do some special checks to first clicked part:

                if (firstClickedPart.ViewerObject is not ToothPart td || !m_processor.GetModifiedParts().Contains(td.PartType))
                {
                    // In fast-click mode, a click on anything other than a modified tooth part
                    // commits the selection's positions and clears the selection. Positions are
                    // committed only for a step that is neither initial nor read-only. In every
                    // case the click ends here.
                    if (!AllowToothSelection && _selectedObjects != null && _selectedObjects.Count > 0)
                    {
                        if (_currentStep != null && _currentStep.IsInitialSetup != true && _currentStep.IsReadOnly != true)
                            ApplyTransformations();

                        ClearSelection();
                    }

                    return;
                }

                var tooth = td.Tooth;

                if (tooth == null) return;

                // Only teeth of the jaw being edited can be picked. JawType.None blocks selection,
                // and any value other than None, UpperJaw or LowerJaw passes both jaw checks.
                var jawToChange = CurrentJawToChange;
                if (jawToChange == JawType.None)
                    return;

                if (jawToChange == JawType.UpperJaw)
                {
                    if (tooth.IsUpper != true) return;
                }

                if (jawToChange == JawType.LowerJaw)
                {
                    if (tooth.IsLower != true) return;
                }

                // dragAllowed starts as the fast-click flag and manualMoveEnabled as true; the
                // checks below only ever switch them off.
                var dragAllowed = FastClickInteraction;
                var manualMoveEnabled = true;

                // The movability checks run only when the tooth mode compares below zero and the
                // current step is neither read-only nor initial.
                var toothMode = DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(tooth);
                if (toothMode < 0 &&
                    !(_currentStep.IsReadOnly ?? false) &&
                    !(_currentStep.IsInitialSetup ?? false))
                {
                    // A tooth that has already been moved despite this mode is always logged as a
                    // session event. It is shown as a warning only when the matching setting is
                    // on.
                    var moveableTooth = DataManager.HasOrthoToothBeenMoved(td);
                    if (moveableTooth ?? false)
                    {
                        if (ApplicationSettings.OrthoVirtualToothSetupShowMovedTeethNotificationsIfMismatchToParameter)
                        {
                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("OrthoToothHasBeenMovedButDefinedAsNonMovableWarning", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Warning);

                        }
                        ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMovedButDefinedAsNonMovableWarning(Tooth={tooth.ToothNumber})");
                    }

                    // There are three outcomes. If the selected engine forbids this tooth number,
                    // a warning is shown and manual moving is off. If the mode is NotMoveable, the
                    // user may confirm to make the tooth movable. Otherwise an error is shown and
                    // manual moving is off.
                    if (NonMovableTeethProvider.IsNonMovableByEngine(
                            tooth.ToothNumber,
                            FiposEngineSelection.SelectedFiposEngine))
                    {
                        manualMoveEnabled = false;

                        SolverenNotification.Show(
                            ConfigBase.Translation.StringFormat(
                                "Ortho.ToothMovement.UnmovableByEngineWarning.Text",
                                tooth.ToothNumberForDisplay),
                            ConfigBase.Translation["Ortho.ToothMovement.UnmovableByEngineWarning.Title"],
                            MessageBoxImage.Warning);
                    }
                    else if (toothMode == OrthoMoveableToothMode.NotMoveable)
                    {
                        // Even when the user agrees to make the tooth movable, this click does not
                        // start a drag.
                        dragAllowed = false;
                        if (SolverenMessageBox.Show(
                                ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableAskToMakeMovable", tooth.ToothNumberForDisplay), 
                                Title,
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Stop) == MessageBoxResult.Cancel)
                        {
                            manualMoveEnabled = false;
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMarkedByUserAsMovable(Tooth={tooth.ToothNumber})");
                            // Confirming stores Moveable both in the tooth's construction
                            // parameter and in the Rx form.
                            tooth.SetConstructionParamAsEnum(ConstructionParam.OrthoMoveableToothMode, OrthoMoveableToothMode.Moveable);
                            RxFormAdapter.SetToothMovableInRxForm(tooth.ToothNumber);
                        }
                    }
                    else // tooth.IsNonMovable:
                    {
                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableError", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Error);
                        manualMoveEnabled = false;
                    }
                }

                // A processor-level false turns manual moving off, and null counts as allowed.
                // When it is allowed, the initial setup and read-only steps still block moving,
                // each with its own notification.
                if (!(m_processor.GetAllowManualToothMovementByUser(td.Teeth) ?? true))
                {
                    manualMoveEnabled = false;
                }
                else
                {
                    if (_currentStep == null ||
                        _currentStep.IsInitialSetup == true)
                    {
                        SolverenNotification.Show("OrthoSetupTargetSelectionRequiredNotfication", Title, MessageBoxImage.Information);
                        manualMoveEnabled = false;
                    }

                    if (_currentStep.IsReadOnly == true)
                    {
                        SolverenNotification.Show("OrthoSetupTargetSelectionRequiredForReadOnlyNotfication", Title, MessageBoxImage.Information);
                        manualMoveEnabled = false;
                    }
                }

                if (manualMoveEnabled)
                {
                    // The gizmo is created on first need and wired to the alignment-finished and
                    // bounding-sphere enter/leave handlers. It is then kept across clicks until a
                    // click on a tooth that may not be moved.
                    if (_alignControl == null)
                    {
                        _alignControl = new AlignmentEditInterface(GetScene());
                        _alignControl.IsAddedToViewer = true;
                        _alignControl.TranslationArrowsVisible = true;
                        _alignControl.EditActionFinishedEvent += OnTeethAlignmentOccurred;
                        _alignControl.BoundingSphereLeaveEvent += OnAlignmentObjectLeave;
                        _alignControl.BoundingSphereEnterEvent += OnAlignmentObjectEnter;
                    }
                }
                else
                {
                    // On a click on a tooth that may not be moved, the selection's moves are
                    // committed and the selection is cleared. The gizmo is disposed, so a later
                    // movable click builds a fresh one.
                    if (_alignControl != null)
                    {
                        ApplyTransformations();
                        ClearSelection();
                        _alignControl.Dispose();
                        _alignControl = null;
                    }

                    dragAllowed = false;

                }

                var selectionChanged = false;

                // Holding Ctrl selects toggle-style multi-selection. This is ignored in fast-click
                // mode, where clicking a tooth outside the selection first commits and clears the
                // old selection.
                var multiSelect = ((Keys)argsMayBeNull.ModifierKeys & Keys.Control) == Keys.Control;
                if (!AllowToothSelection)
                {
                    if (!_selectedObjects.Contains(td) && _selectedObjects.Count > 0)
                    {
                        ApplyTransformations();
                        ClearSelection();
                    }

                    multiSelect = false;
                }

                if (multiSelect)
                {
                    // Ctrl-click on an already selected tooth deselects it and detaches it from
                    // the gizmo. selectionChanged stays false, so no drag starts.
                    if (_selectedObjects.Contains(td))
                    {
                        td.IsSelected = false;
                        _selectedObjects.Remove(td);

                        if (_alignControl != null)
                            _alignControl.ChildObjectRemove(td);
                    }
                    else
                    {
                        // 0-transformation in prior to adding another object.
                        updateAlignControlMatrixAndApplyDeltaRotation(Matrix4.Identity);

                        // The gizmo frame is reset to identity and every selected part, the new
                        // one included, is re-attached, so the group moves around one common world
                        // frame.
                        if (_alignControl != null)
                        {
                            _alignControl.ChildObjectRemoveAll();
                            _alignControl.MatrixToWorld = Matrix4.Identity;
                        }

                        td.IsSelected = true;
                        _selectedObjects.Add(td);

                        if (_alignControl != null)
                            foreach (ToothPart part in _selectedObjects)
                                _alignControl.ChildObjectAdd(part, true);

                        selectionChanged = true;
                    }
                }
                else
                {
                    // A plain click on an unselected tooth commits and replaces the selection.
                    // Clicking a tooth that is already selected leaves everything as it is.
                    if (!_selectedObjects.Contains(td))
                    {
                        ApplyTransformations();
                        ClearSelection();

                        td.IsSelected = true;
                        _selectedObjects.Add(td);

                        // The gizmo is placed in the tooth's own coordinate system stored in its
                        // mesh data, falling back to identity when that entry is absent.
                        Matrix4 segmentedToothCoordinateSystem = td.GetMeshData_Matrix4("OrthoSegmentedToothCoordinateSystem") ?? Matrix4.Identity;

                        updateAlignControlMatrixAndApplyDeltaRotation(segmentedToothCoordinateSystem);

                        if (_alignControl != null)
                        {
                            _alignControl.MatrixToWorld = segmentedToothCoordinateSystem;
                            _alignControl.ChildObjectAdd(td, false); // false to skip some matrix computation 
                        }

                        selectionChanged = true;
                    }
                }

                // The placement info window shows a displacement only when exactly one tooth is
                // selected; with zero or several selected it shows the default.
                if (PlacementInfoToolWindow.IsOpen)
                {
                    if (_selectedObjects.Count != 1)
                    {
                        PlacementInfoToolWindow.Content.ToothDisplacementInfo = ToothDisplacement.Default;
                    }
                    else
                    {
                        var displacement = OrthoVirtualSetupProcessor.GetToothDisplacement(_selectedObjects.First().Tooth);
                        PlacementInfoToolWindow.Content.ToothDisplacementInfo = displacement;
                    }
                }

                // The clicked tooth's current position is recorded in the step and the step is
                // stamped as modified, even when only the selection changed.
                if (_currentStep != null &&
                    td != null &&
                    manualMoveEnabled)
                {
                    _currentStep.LastModifiedTime = DateTime.UtcNow;
                    var selectFirstClickedPart = td;
                    _currentStep.AddOrUpdateObjectPosition(selectFirstClickedPart, selectFirstClickedPart.MatrixToWorld);

                }

                // In fast-click mode a newly selected movable tooth starts dragging right away
                // from this mouse-down, so the user need not press again.
                if (FastClickInteraction &&
                    selectionChanged && _alignControl != null
                    && td != null && td.IsSelected &&
                    dragAllowed && manualMoveEnabled
                )
                {
                    _alignControl.ForceBeginDragging(argsMayBeNull);
                }
            }
        }

        /// <summary>
        /// FastClickInteraction means that the user just has to click on an object and not drag it, to start moving it.
        /// </summary>
        public bool FastClickInteraction { get { return _FastClickInteraction; } set { _FastClickInteraction = value; } }
        /// <summary>
        /// AllowToothSelection means that the user can select a object and move it
        /// </summary>
        public bool AllowToothSelection
        {
            // Both flags share one stored value: selection mode is the negation of fast-click
            // mode, and setting either one flips the other.
            get { return !FastClickInteraction; }
            set { FastClickInteraction = !value; }
        }


        /// <summary>
        /// Deselects all parts and leaves the gizmo at identity with no children. It stores no
        /// positions, so callers run ApplyTransformations first when moves must be kept.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var v in _selectedObjects)
            {
                v.IsSelected = false;
            }

            // This runs while _selectedObjects still holds the parts, before the list is cleared
            // below.
            updateAlignControlMatrixAndApplyDeltaRotation(Matrix4.Identity);
            _selectedObjects.Clear();

            if (_alignControl != null)
            {
                _alignControl.ChildObjectRemoveAll();
                _alignControl.MatrixToWorld = Matrix4.Identity;
            }

            if (PlacementInfoToolWindow.IsOpen)
            {
                PlacementInfoToolWindow.Content.ToothDisplacementInfo = ToothDisplacement.Default;
            }
        }

        /// <summary>
        /// applies the transformation of the _selectedObject ToothPart (s) to its IntermedateStep
        /// </summary>
        public void ApplyTransformations()
        {
            // Throws when no step is current. OnSceneMouseDownObject returns earlier in that case,
            // but other callers must make sure a step is set.
            if (_currentStep == null)
                throw new Exception("_currentStep should always exist and be selected");
            // Writes each selected part's current world matrix into the step; with an empty
            // selection nothing is written.
            foreach (var v in _selectedObjects)
            {
                _currentStep.AddOrUpdateObjectPosition(v, v.MatrixToWorld);
            }
        }

        /// <summary>
        /// Scans the hit list in order and returns the first ToothPart entry that has triangles and
        /// qualifies. With the flag false, any such tooth part qualifies. With it true, a part
        /// qualifies if the processor modifies it. It also qualifies if it is visible, has opacity
        /// not below 0.9, and is not a single-tooth part of the same tooth as the first modifiable
        /// part in the list. A null or empty list, or no match, gives null.
        /// </summary>
        private ObjectPartInfo GetFirstClickPartInList(List<ObjectPartInfo> voList, bool tryToFindClickableModifyableVisiblepart)
        {
            if (voList == null || voList.Count == 0) { return null; }
            // selectedTooth is the first modifiable tooth part under the cursor. The loop uses it
            // so that an overlapping visible part of the same tooth does not take its place.
            var selectedTooth = voList.Select(x => x.ViewerObject).Where(
                x => x != null && x is ToothPart && m_processor.GetAllPartsToModify().Contains(x)).FirstOrDefault() as ToothPart;

            for (int i = 0; i < voList.Count; i++)
            {
                var vo = voList[i].ViewerObject;
                if (vo != null && vo is ToothPart)
                {
                    var td = vo as ToothPart;
                    // Parts with no triangles are not rendered, so they are skipped as click
                    // targets.
                    if (td.TriangleCount == 0) continue;//supress rendering
                    if (!tryToFindClickableModifyableVisiblepart ||
                        m_processor.GetAllPartsToModify().Contains(td)
                        || (!(td.Opacity < 0.9) && td.Visible
                            && !(selectedTooth != null &&
                                 selectedTooth.Tooth == td.Tooth && td.Teeth.Count == 1 && selectedTooth.Teeth.Count == 1))
                       )
                    {
                        return voList[i];
                    }
                }
            }

            return null;
        }

        public bool AllowFiposGenerationOnly
        {
            get
            {
                // True when the processor forbids manual movement for the applicable teeth. When
                // that answer is null, it is true only for the Fipos service processor.
                return !(m_processor as OrthoVirtualSetupProcessor).GetAllowManualToothMovementByUser(m_processor.ApplicableTeeth) ??
                    (m_processor is OrthoVirtualSetupFiposServiceProcessor);
            }
        }


        /// <summary>
        /// Appends a new empty step, makes it current, and then clears the arch-animation processor
        /// record from all jaw parts.
        /// </summary>
        void ExecuteAddStep()
        {
            var step = new IntermediateStep();
            IntermediateSteps.Add(step);
            CurrentStep = step;

            ClearProcessorUsed();
        }

        private void ClearProcessorUsed()
        {
            foreach (var v in GetJaw().AllParts)
            {
                v.ClearProcessorsUsed(typeof(OrthoArchAnimationProcessor));
            }
        }



        private void UpdateStepInfo(IntermediateStep step)
        {
            // The jaw currently being edited is used as the filter.
            UpdateStepInfo(step, CurrentJawToChange);
        }

        /// <summary>
        /// Copies the world matrices of all parts to modify into the step, limited to one jaw for
        /// UpperJaw or LowerJaw. Null and read-only steps are skipped. The initial setup must not
        /// be passed in, and Trace.Assert reports it when it is.
        /// </summary>
        private void UpdateStepInfo(IntermediateStep step, JawType jawType)
        {
            if (step == null)
                return;
            Trace.Assert(step.IsInitialSetup != true, "We must never change the initial setup");
            if (step.IsReadOnly == true)
                return;

            foreach (var v in m_processor.GetAllPartsToModify(true))
            {
                if (jawType == JawType.UpperJaw)
                {
                    if (v.IsUpper != true)
                        continue;
                }

                if (jawType == JawType.LowerJaw)
                {
                    if (v.IsLower != true)
                        continue;
                }

                step.AddOrUpdateObjectPosition(v, v.MatrixToWorld);
            }
        }


        /// <summary>
        /// True if any step is not flagged as initial setup, where a null flag counts as
        /// non-initial. A null or empty list gives false.
        /// </summary>
        public bool HasNonInitialSteps
        {
            get
            {
                if (IntermediateSteps == null)
                    return false;
                if (IntermediateSteps.Any(s => s.IsInitialSetup != true))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// We also want to show parts which may be needed for visualization, but not be used for the modifications
        /// </summary>
        public List<ToothPart> RelevantPartsOfJaw(JawType jawType)
        {
            // Collects the processor's input parts plus one display part for each applicable
            // tooth. That part is picked by priority: setup target, then skeleton assembling
            // target mesh, then setup target guide, then anatomic. Duplicates are skipped and the
            // result is filtered to the given jaw; other jaw values keep all parts.
            List<ToothPart> otherParts = new List<ToothPart>();
            var dataParts = m_processor.GetAllPartsForInput(false);
            foreach (var v in m_processor.ApplicableTeeth)
            {
                var tp = v[ToothPartType.OrthoSetupTarget];
                if (tp == null)
                    tp = v[ToothPartType.ToothSegmentationSubPart_SkeletonIAssemblingTargetMesh];
                if (tp == null)
                    tp = v[ToothPartType.OrthoSetupTargetGuide];
                if (tp == null)
                    tp = v[ToothPartType.Anatomic];

                if (tp != null && !dataParts.Contains(tp))
                {
                    dataParts.Add(tp);
                }
            }

            foreach (var v in dataParts)
            {
                if (otherParts.Contains(v))
                    continue;
                if (jawType == JawType.UpperJaw)
                {
                    if (v.IsUpper != true)
                        continue;
                }

                if (jawType == JawType.LowerJaw)
                {
                    if (v.IsLower != true)
                        continue;
                }

                otherParts.Add(v);
            }
            return otherParts;
        }

        /// <summary>
        /// Illumination effects acquired in ShowJaw; they are disposed at the start of the next
        /// ShowJaw so the glows do not pile up.
        /// </summary>
        List<IDisposable> _fadeOutEffects;

        /// <summary>
        /// Disposes and forgets all fade-out effects while keeping the list itself for reuse.
        /// </summary>
        private void ClearFadeOutEffects()
        {
            if (_fadeOutEffects != null)
            {
                foreach (var v in _fadeOutEffects)
                    v.Dispose();

                _fadeOutEffects.Clear();
            }
        }

        /// <summary>
        /// Show only relevant tooth parts for the selected jaw
        /// For example: ShowJaw(JawType.LowerJaw) will hide every part except for IntermediateStep Lower Jaw
        /// </summary>
        public void ShowJaw(JawType jawType, bool allowAffectOtherPartsThatAreNotRelevant, OrthoVirtualSetupProcessorControl view)
        {
            // Earlier fade-out glows are released first because ShowJaw acquires new ones below.
            ClearFadeOutEffects();

            // isUpperParam is true for upper, false for lower and null for any other jaw value;
            // TeethOfSameJaw receives it below.
            bool? isUpperParam = null;
            if (jawType == JawType.UpperJaw)
                isUpperParam = true;
            else if (jawType == JawType.LowerJaw)
                isUpperParam = false;

            var otherParts = RelevantPartsOfJaw(jawType);
            // Parts outside the relevant set are hidden only when the caller allows it or a single
            // jaw is chosen.
            if (allowAffectOtherPartsThatAreNotRelevant || isUpperParam != null)
            {
                foreach (var v in GetJaw().AllParts)
                {
                    if (!otherParts.Contains(v))
                        v.Visible = false;
                }
            }

            // The relevant parts are recomputed and shown fully opaque.
            foreach (var v in RelevantPartsOfJaw(jawType))
            {
                v.Visible = true;
                v.Opacity = 1f;
                
            }

            if (jawType == JawType.UpperJaw || jawType == JawType.LowerJaw)
            {
                // For a single jaw, the opposite jaw's still-visible parts are dimmed to the
                // configured opacity, or hidden when that setting is zero or negative. Example:
                // with the setting at 0.3 and UpperJaw chosen, visible lower parts get opacity
                // 0.3.
                foreach (var v in RelevantPartsOfJaw(jawType == JawType.UpperJaw ? JawType.LowerJaw : JawType.UpperJaw))
                {
                    if (v.Visible == true)
                    {
                        if (ApplicationSettings.OrthoVirtualToothSetupOpacityOfOtherJaw > 0f)
                        {
                            v.Opacity = ApplicationSettings.OrthoVirtualToothSetupOpacityOfOtherJaw;
                        }
                        else
                        {
                            v.Visible = false;
                        }
                    }
                }
            }

            foreach (var v in GetJaw().TeethOfSameJaw(isUpperParam))
            {
                // The reduced tooth falls back to the border-line template part, and it is changed
                // only if a traced preparation also exists.
                var reducedTooth = v[ToothPartType.OrthoReducedTooth];
                if (reducedTooth == null)
                {
                    reducedTooth = v[ToothPartType.ToothMassLossRestoTemplateMeshTracedSubPart_BorderLineSit];
                }

                var tpTracedPrepTooth = v[ToothPartType.ToothMassLossTracedPreparation];
                if (reducedTooth != null && tpTracedPrepTooth != null)
                {
                    // Each flag is passed to the view's Save call before it is changed here. The
                    // reduced tooth is made non-clickable and gets the configured opacity unless
                    // that is NaN. It also gets a distance-dependent inner glow when the fade-out
                    // setting is positive.
                    view.SaveMouseColliderFlag(reducedTooth, false);
                    reducedTooth.IsMouseCollider = MouseColliderState.No;
                    if (!double.IsNaN(ApplicationSettings.OrthoVirtualToothSetupSegmentedToothOpacity))
                        reducedTooth.OpacitySignedWithVisibility = ApplicationSettings.OrthoVirtualToothSetupSegmentedToothOpacity;
                    if (ApplicationSettings.OrthoVirtualToothSetupSegmentedToothFadeOut > 0f)
                    {
                        _fadeOutEffects.Add(reducedTooth.AcquireIllumination(ViewerObject.IlluminationAcquirationType.InnerGlowDistanceDependant));
                    }
                }

                foreach (var tpMasticationAssistPart in v.GetAllPartsByType(ToothPartTypeCollection.ToothMassLossVisualizationHelperParts))
                {
                    if (tpMasticationAssistPart != null)
                    {
                        // Helper parts of the mass-loss visualization are hidden and made
                        // non-clickable, after their flags have been handed to the view.
                        view.SaveMouseColliderFlag(tpMasticationAssistPart, false);
                        view.SaveVisibilityFlag(tpMasticationAssistPart, false);
                        view.SaveTransparencyFlag(tpMasticationAssistPart, false);
                        tpMasticationAssistPart.IsMouseCollider = MouseColliderState.No;
                        tpMasticationAssistPart.Visible = false;
                    }
                }

                // The restorative target part for the reduced tooth keeps its visibility but takes
                // the anatomic target opacity, unless that setting is NaN.
                var tpReducedToothTargetRestorationPart = DataManager.GetOrthoReducedToothTargetRestorativePart(v, m_processor.GetPartToModify(v), true);
                {
                    if (tpReducedToothTargetRestorationPart != null)
                    {
                        view.SaveMouseColliderFlag(tpReducedToothTargetRestorationPart, false);
                        view.SaveVisibilityFlag(tpReducedToothTargetRestorationPart, false);
                        view.SaveTransparencyFlag(tpReducedToothTargetRestorationPart, false);
                        if (!double.IsNaN(ApplicationSettings.OrthoVirtualToothSetupAnatomicTargetOpacity))
                            tpReducedToothTargetRestorationPart.OpacitySignedWithVisibility = ApplicationSettings.OrthoVirtualToothSetupAnatomicTargetOpacity;
                    }
                }
            }

            // When enabled, the camera turns to a default view chosen per jaw. For a single jaw
            // the rotation is forced but not the zoom.
            if (ApplicationSettings.SolverenOrthoRotateJawOnSelection)
            {
                if (isUpperParam != null)
                {
                    if (isUpperParam.Value == true)
                    {
                        GetScene().SetDefaultViewByAngleValue(double.NegativeInfinity, ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, forceZoom: false, forceRotation: true);
                    }
                    else
                    {
                        GetScene().SetDefaultViewByAngleValue(0, ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, forceZoom: false, forceRotation: true, 90);
                    }
                }
                else
                {
                    GetScene().SetDefaultViewByAngleValue(0);
                }
            }

            // Forces an immediate redraw so the visibility and opacity changes show at once.
            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Each read of this property creates a new command object, and the command can always
        /// execute.
        /// </summary>
        public RelayCommand OrthoSetupResetToInitialPositionCommand =>
            new RelayCommand((_) => OrthoSetupResetToInitialPosition(),
            (_) => true
            );

        /// <summary>
        /// Resets teeth of the current editable step to their initial-setup positions. With no
        /// selection, the user must confirm and all modifiable traced-preparation parts are reset;
        /// with a selection, only the selected traced-preparation parts are. Positions come from
        /// the step flagged as initial setup, or from the first step if none is flagged. They are
        /// then written into the current step.
        /// </summary>
        private void OrthoSetupResetToInitialPosition()
        {
            // A missing, initial or read-only step, or an empty step list, is refused with an
            // error notification.
            if (_currentStep == null || (_currentStep.IsInitialSetup ?? false) || IntermediateSteps.Count == 0)
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredNotfication", Title, MessageBoxImage.Error);
                return;
            }
            else if (_currentStep.IsReadOnly ?? false)
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredForReadOnlyNotfication", Title, MessageBoxImage.Error);
                return;
            }

            List<ToothPart> parts;

            if (_selectedObjects == null || _selectedObjects.Count == 0)
            {
                if (SolverenMessageBox.Show(ConfigBase.Translation["OrthoSetupResetCurrentToInitialPositionQuestion"], Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                    return;

                parts = m_processor.GetAllPartsToModify(true).Where(tp => tp.PartType == ToothPartType.ToothMassLossTracedPreparation).ToList();
            }
            else
            {
                parts = _selectedObjects.Where(tp => tp.PartType == ToothPartType.ToothMassLossTracedPreparation).ToList();
            }

            ClearSelection();

            var initialStep = IntermediateSteps.FirstOrDefault(s => s.IsInitialSetup == true) ?? IntermediateSteps[0];

            initialStep.RestorePositions(parts);
            _currentStep.LastModifiedTime = DateTime.UtcNow;

            // After restoring, each part's matrix is copied into the current step so the reset is
            // kept there.
            foreach (var obj in parts)
                _currentStep.AddOrUpdateObjectPosition(obj, obj.MatrixToWorld);

            ShowMovedTeethNotification();

            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Any step not flagged as initial setup may be removed, subject to the count check in
        /// RemoveStep.
        /// </summary>
        public bool IsRemoveCurrentStepEnabled => CurrentStep != null && CurrentStep.IsInitialSetup != true;

        public RelayCommand RemoveCurrentStepCommand =>
            new RelayCommand((_) => RemoveStep(),
            (_) => true
            );

        /// <summary>
        /// The initial setup and the only remaining step can never be removed. Removal needs a Yes,
        /// and afterwards the first remaining step becomes current.
        /// </summary>
        private void RemoveStep()
        {
            if (!IsRemoveCurrentStepEnabled || IntermediateSteps.Count < 2)
                return;

            // The step's name and creation time are shown in the confirmation text.
            string toothInfo = "Name: " + CurrentStep.NameForDisplay + " \nCreated: " + CurrentStep.CreationTime;

            if (SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("OrthoVirtualSetupProcessorControl.DeleteAlignmentPlan.Warning.Message", toothInfo), 
                ConfigBase.Translation["OrthoVirtualSetupProcessorControl.DeleteAlignmentPlan.Warning.Header"],
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return;
            }

            // The flag is raised only around the removal, so handlers that check it can ignore the
            // change caused by removing the current item; the first remaining step then becomes
            // current.
            _temporaryIgnoreSelectionChanged = true;
            IntermediateSteps.Remove(CurrentStep);
            _temporaryIgnoreSelectionChanged = false;
            CurrentStep = IntermediateSteps.First();
        }

        /// <summary>
        /// Async command wrappers: each read creates a new command that can always execute.
        /// </summary>
        public RelayCommandAsync ConvertToRestorationCommandAsync =>
            new RelayCommandAsync(async (_) => { await ConvertToRestoration(); },
            (_) => true
            );

        public RelayCommandAsync RegisterOrthoPlanToMeshCommandAsync => new
            RelayCommandAsync(async (_) => { await RegisterOrthoPlanToMesh(); },
            (_) => true
            );        
    }
}
