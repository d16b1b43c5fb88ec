using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewerObjects;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessors;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps {
    /// <summary>
    /// The modeling work of the step: picking, basic placement, measurements, outlines, the library teeth and the
    /// secondary views.
    /// </summary>
    public partial class ModelingPageViewModel : WizardStepBase {
        /// <summary>
        /// Whether updating the secondary views' part visibilities may hide parts, or only shows them.
        /// </summary>
        public enum UpdateSecondaryViewPartVisibilitiesMode {
            AllowMakeInvisible,
            OnlyMakeVisible,
        }

        private static SmileDesignModel StaticSmileDesignModel => SmileDesignModel.Instance;

        private readonly List<ToothPart> _pickableParts = new List<ToothPart>();
        private readonly List<(Scene Scene, ToothPart Part)> _measuredParts = new List<(Scene, ToothPart)>();

        #region picking

        private void InitToothpartPicking() {
            ClearToothpartPicking();
            foreach (ToothPart tp in SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw)) {
                tp.IsMouseCollider = MouseColliderState.Enabled;
                _pickableParts.Add(tp);
            }
        }

        private void ClearToothpartPicking() {
            foreach (ToothPart tp in _pickableParts)
                tp.IsMouseCollider = MouseColliderState.Disabled;
            _pickableParts.Clear();
            _selectCandidates.Clear();
            _deselectCandidates.Clear();
        }

        /// <summary>
        /// Forgets the answers the user gave to the ortho movement questions, so they are asked again.
        /// </summary>
        private void ClearPickingMessageBoxQuestionResults() {
            _orthoMovementAcceptedByUser?.Clear();
            _orthoMovementCheckboxResult = null;
        }

        private void OnAddRemoveSelectionKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            // Ctrl adds to, Shift removes from the picked parts while held.
            if (!IsPickToothparts) return;
            if (e.Control) _deselectCandidates.Clear();
            if (e.Shift) _selectCandidates.Clear();
        }

        private void OnAddRemoveSelectionKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (!e.Control) _selectCandidates.Clear();
            if (!e.Shift) _deselectCandidates.Clear();
        }

        #endregion

        #region basic placement and edit frames

        private List<ToothPart> GetObjectsOfInterestForEditing(Jaw jaw, bool includeSmileDesignEditingPartsStoredInJaw)
            => SmileDesignUtils.GetObjectsOfInterestForEditing(jaw, includeSmileDesignEditingPartsStoredInJaw);

        private void ActivateBasicPlacement(List<ToothPart> parts) {
            _basicPlacementParts = parts ?? new List<ToothPart>();
            _basicPlacementPartsModified = false;
            foreach (ToothPart tp in _basicPlacementParts) {
                tp.Backup_StoreData(false);
                tp.FreeformingAllowed = true;
            }
        }

        /// <summary>
        /// Ends basic placement; cancel puts the parts back where they were when it started.
        /// </summary>
        private void DeactivateBasicPlacement(bool cancel) {
            if (_basicPlacementParts == null) return;
            foreach (ToothPart tp in _basicPlacementParts) {
                if (cancel && tp.Backup_GetCount() > 0)
                    tp.Backup_RestoreData(tp.BackupCurrentID);
                tp.FreeformingAllowed = false;
            }
            _basicPlacementParts.Clear();
            _basicPlacementPartsModified = false;
            RemoveEditFrames();
            EnforceDrawSecondaryViews(force: true);
        }

        private void RemoveEditFrames() {
            foreach (EditFrame ef in _editFrames)
                foreach (ToothPart tp in ef.Parts)
                    tp.FreeformingAllowed = false;
            _editFrames.Clear();
            _editFrameSymmetryValid = false;
        }

        private void SetEditFramesVisible(bool visible) {
            foreach (EditFrame ef in _editFrames)
                foreach (ToothPart tp in ef.Parts)
                    tp.FreeformingAllowed = visible;
        }

        /// <summary>
        /// The denture's posterior groups are released; they are built again when modeling starts.
        /// </summary>
        private void ProstheticToothRepairBlockPlacement() {
            _leftPosteriors = null;
            _rightPosteriors = null;
        }

        #endregion

        #region measurements

        private void ClearMeasurements() {
            _measurementTools?.ForEach(m => m.Dispose());
            _measurementTools?.Clear();
            _measuredParts.Clear();
        }

        private void MeasurePart(Scene scene, ToothPart tp) {
            if (scene == null || tp == null)
                return;
            _measurementTools ??= new List<MeasurementTool>();
            _measurementTools.Add(new MeasurementTool(scene, new List<ToothPart> { tp }));
            _measuredParts.Add((scene, tp));
        }

        private void UpdateMeasurements() {
            var measured = _measuredParts.ToList();
            ClearMeasurements();
            measured.ForEach(m => MeasurePart(m.Scene, m.Part));
        }

        #endregion

        #region outlines, library teeth and backups

        /// <summary>
        /// The edited parts get the editing outline colour, the other parts of interest the plain one.
        /// </summary>
        private void UpdateTeethOutlineColor(IEnumerable<ToothPart> edited, IEnumerable<ToothPart> others) {
            System.Drawing.Color editedColor = Config.ColorParams.GetColor("SmileDesign.TeethOutlineEditing");
            System.Drawing.Color otherColor = Config.ColorParams.GetColor("SmileDesign.TeethOutline");
            foreach (ToothPart tp in edited ?? Enumerable.Empty<ToothPart>())
                tp.ColorDiffuse = editedColor;
            foreach (ToothPart tp in others ?? Enumerable.Empty<ToothPart>())
                tp.ColorDiffuse = otherColor;
        }

        /// <summary>
        /// A full or single-arch denture case never gets library teeth here. A preplaced bridge only enables the selection
        /// controls; otherwise the selected library's teeth are loaded.
        /// </summary>
        private void PlaceLibraryTeeth() {
            if (IsFullDentureOrSingleArchDentureCase)
                return;
            LibrarySelectionControlsEnabled = true;
            BridgeModelNotDetectedWarningVisible = false;
            UpdateToothModels(forceUpdate: true);
        }

        /// <summary>
        /// Rebuilds the library teeth for the selection (forceUpdate: also when nothing is pending); the edit frames and
        /// measurements are dropped first, drawing is suppressed meanwhile.
        /// </summary>
        private void UpdateToothModels(bool forceUpdate, bool doCheckIfScanIsAvailable = false) {
            if (Scene == null || Jaw == null)
                return;
            if (!forceUpdate && UpdateToothModelsCallPendingFlag != true)
                return;
            using (Scene.GetSuppressDrawLock()) {
                RemoveEditFrames();
                ClearMeasurements();

                if (doCheckIfScanIsAvailable && Jaw.AllParts.Count == 0)
                    return;

                ModelLibrarySelectionValueUpdateByToothModels(SmileDesignUtils.GetObjectsOfInterestForEditing(Jaw));

                if (IsModelingTabSelected && IsBasicPlacement)
                    ActivateBasicPlacement(GetObjectsOfInterestForEditing(Jaw, includeSmileDesignEditingPartsStoredInJaw: true));

                // Clearing this flag tells the Next and Previous handlers that the models were rebuilt.
                UpdateToothModelsCallPendingFlag = false;
            }
        }

        private void StoreAdditionalBackup() {
            if (UndoRedoInformation == null)
                return;
            foreach (ViewerObject vo in UndoRedoInformation.Parts)
                vo.Backup_StoreData(false);
        }

        private void OnUndoRedoActionEnd(UndoRedoControlInformation sender, bool undoOtherwiseRedo) {
            UpdateMeasurements();
            OnUpdateTeethOutlineColor(null, null);
            EnforceDrawSecondaryViews(force: true);
        }

        #endregion

        #region other processors

        /// <summary>
        /// The parts the placement processor changes keep a backup, so other processors start from the state left here.
        /// </summary>
        private void PrepareForOtherProcessors() {
            foreach (ToothPart tp in SmileDesignUtils.GetObjectsOfInterestModifiedByCorrectPlacementProcessor(Jaw, onlyParts: true))
                UpdateForOtherProcessors(tp);
        }

        private void UpdateForOtherProcessors(ToothPart tp) {
            tp?.Backup_StoreData(false);
        }

        private void FinishForOtherProcessors() {
            PrepareForOtherProcessors();
        }

        #endregion

        #region secondary views

        /// <summary>
        /// The front view, the occlusal view (from below for lower-only teeth) and the side view.
        /// </summary>
        private void UpdateSecondaryViewTransformations() {
            _secondaryViewTransformations ??= new[] { Matrix4.Identity, Matrix4.Identity, Matrix4.Identity };
            var objectsOfInterest = SmileDesignUtils.GetObjectsOfInterestModifiedByCorrectPlacementProcessor(Jaw, onlyParts: true);
            int lowerCount = objectsOfInterest.Count(x => x.Tooth?.IsLower == true);
            int upperCount = objectsOfInterest.Count(x => x.Tooth?.IsUpper == true);
            _secondaryViewTransformations[1] = lowerCount > 0 && upperCount == 0
                ? Matrix4.Rotation(Vec3.AxisX, Math.PI / 2.0)
                : Matrix4.Rotation(Vec3.AxisX, -Math.PI / 2.0);
            _secondaryViewTransformations[2] = Matrix4.Rotation(Vec3.AxisY, Math.PI / 2.0);
        }

        private Matrix4 GetSecondaryViewResetOrientation(int i, bool scaleCameraPositionWithFocusDistance, bool updateAxis) {
            if (_secondaryViewTransformations == null || i < 0 || i >= _secondaryViewTransformations.Length)
                UpdateSecondaryViewTransformations();
            if (updateAxis)
                UpdateOrientationAxes();
            Matrix4 reference = _model.DefaultViewMatrix.isZero ? Scene.ViewMatrix : _model.DefaultViewMatrix;
            return reference.GetRotationMatrix3() * _secondaryViewTransformations[Math.Clamp(i, 0, _secondaryViewTransformations.Length - 1)];
        }

        /// <summary>
        /// The copies in the secondary views take the visibility of their parts; with AllowMakeInvisible hidden parts are
        /// hidden there too.
        /// </summary>
        private void UpdateSecondaryViewPartVisibilities(UpdateSecondaryViewPartVisibilitiesMode mode) {
            foreach (var entry in SharedToothPartMap) {
                foreach (ToothPart copy in entry.Value) {
                    if (entry.Key.Visible || mode == UpdateSecondaryViewPartVisibilitiesMode.AllowMakeInvisible)
                        copy.Visible = entry.Key.Visible;
                }
            }
            EnforceDrawSecondaryViews(force: true);
        }

        private void RefreshSecondaryViewsRenderEffect() {
            foreach (var view in SecondaryViews) {
                if (SecondaryViewOutlineState.TryGetValue(view.SceneSecondary, out bool outline))
                    RenderEffectProvider.SetOutline(view.SceneSecondary, outline);
            }
            EnforceDrawSecondaryViews(force: true);
        }

        private void EnforceDrawSecondaryViews(bool force) {
            foreach (var view in SecondaryViews) {
                if (force) view.SceneSecondary.EnforceDrawNow();
                else view.SceneSecondary.EnforceDrawSoon();
            }
        }

        /// <summary>
        /// The copies take the colours of their parts.
        /// </summary>
        private void UpdateSecondaryColorsTimerElapsed(ViewerMouseButtons freeformButtons) {
            foreach (var entry in SharedToothPartMap)
                foreach (ToothPart copy in entry.Value)
                    copy.ColorDiffuse = entry.Key.ColorDiffuse;
            EnforceDrawSecondaryViews(force: false);
        }

        /// <summary>
        /// With view obstructions hidden, the opposing jaw's copies are hidden in the occlusal view.
        /// </summary>
        private void ApplyAutoHideOpposingJawLogic(SecondarySceneViewControl secondaryView, bool autoHide) {
            int index = Array.IndexOf(SecondaryViews, secondaryView);
            var edited = SmileDesignUtils.GetObjectsOfInterestForEditing(Jaw, includeSmileDesignEditingPartsStoredInJaw: true);
            bool editsLower = edited.Any(p => p.Tooth?.IsLower == true);
            foreach (var entry in SharedToothPartMap) {
                var tooth = entry.Key.Tooth;
                bool opposing = tooth != null && (tooth.IsLower == true) != editsLower;
                foreach (ToothPart copy in entry.Value.Where(c => secondaryView.GetSecondary(entry.Key) == c))
                    copy.Visible = entry.Key.Visible && !(autoHide && index == 1 && opposing);
            }
        }

        #endregion

        #region orientation

        /// <summary>
        /// The frontal, up-down and side axes of the smile, from the default view (else the current view).
        /// </summary>
        private void UpdateOrientationAxes() {
            Matrix4 view = _model.DefaultViewMatrix.isZero ? Scene.ViewMatrix : _model.DefaultViewMatrix;
            Matrix4 toWorld = view.GetRotationMatrix3().Inverse();
            _frontalAxis = toWorld * Vec3.AxisZ;
            _upDownAxis = toWorld * Vec3.AxisY;
            _sideAxis = toWorld * Vec3.AxisX;
        }

        /// <summary>
        /// The axes are taken with the up-down axis on the scan's occlusal direction (the view's up).
        /// </summary>
        private void FixScanAxisOcclusals() {
            UpdateOrientationAxes();
            _upDownAxis = Scene.ViewAxisUp;
        }

        /// <summary>
        /// The centre of the restorations (else of all parts of interest), else the centre of interest of the scene.
        /// </summary>
        private Vec3 FindSmileCenterPoint(bool restorationIfAvailable) {
            var parts = restorationIfAvailable ? SmileDesignUtils.GetObjectsOfInterestForEditing(Jaw, includeSmileDesignEditingPartsStoredInJaw: true) : new List<ToothPart>();
            if (parts.Count == 0)
                parts = SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw);
            parts = parts.Where(p => p is not Image2DPart && p.BoundingBox != null && !p.BoundingBox.IsEmpty).ToList();
            if (parts.Count == 0)
                return SmileDesignUtils.GetCenterOfInterest(Jaw, Scene);
            Vec3 sum = Vec3.Zero;
            foreach (var p in parts)
                sum += p.BoundingBox.Center;
            return sum / parts.Count;
        }

        /// <summary>
        /// The orientation of the smile's mirror plane: its x axis is the side axis (the plane's normal), placed at the smile
        /// centre when asked.
        /// </summary>
        private Matrix4 GetSymmetryMirrorOrientation(bool aroundSmileCenter) {
            UpdateOrientationAxes();
            Vec3 center = aroundSmileCenter ? FindSmileCenterPoint(restorationIfAvailable: true) : Vec3.Zero;
            return Matrix4.Translation(center) * Matrix4.Rotation(Vec3.AxisX, _sideAxis);
        }

        #endregion

        #region events

        private void Mainwindow_OnColorScanButtonChanged(object sender, IDentalCADWindow.ColorScanButtonEventArgs e) {
            RefreshSecondaryViewsRenderEffect();
        }

        private void RenderEffectProvider_RenderEffectDrawModeChanged(object sender, EventArgs e) {
            _selectedDrawMode = RenderEffectProvider.DrawMode;
            RefreshSecondaryViewsRenderEffect();
        }

        /// <summary>
        /// Freeform editing is offered when a freeform processor has teeth to work on.
        /// </summary>
        private void SetStartFreeformButtonState() {
            using (var proc = new FreeformProcessor()) {
                proc.Teeth = Jaw?.Teeth;
                IsFreeformEnabled = proc.ApplicableTeeth.Count > 0;
            }
        }

        #endregion
    }
}
