/*
 * Connects a tooth morphing view model to the 3D scene of its acting parts and turns scene mouse
 * input into morphing calls. A left-button press on an acting part starts a drag translated from
 * the mouse position. Freeform movements are forwarded to the view model, and any scene mouse-up
 * ends the freeform update. Releasing the button on an object or leaving the scene during a drag
 * reruns the articulator. Ctrl or Shift with the mouse wheel steps the front and posterior
 * abrasion ratios. The view model's IsLoaded, ActingParts and PartInteractionCurrentlyAllowed
 * notifications decide which scene is attached and which parts may be freeformed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.ViewModels.Interface.ToothPlacement;

namespace DentalProcessors.Views.ToothPlacement
{
    internal class InstantAnatomicToothMorphingSceneView
    {
        private IInstantAnatomicToothMorphingViewModel _dataContext;
        /// <summary>
        /// Holds only the parts whose FreeformingAllowed this class turned on, so detaching a scene
        /// can switch exactly those off again.
        /// </summary>
        private List<ToothPart> _freeformingEnabledOnParts = new ();
        private Scene _scene;
        /// <summary>
        /// True from a qualifying left press on an acting part until the matching object mouse-up
        /// or the mouse leaving the scene.
        /// </summary>
        private bool _freeforming;

        public void LoadDataContext(IInstantAnatomicToothMorphingViewModel viewModel)
        {
            // Unload detaches the previous view model's handler and scene first, so loading twice
            // does not leave duplicate subscriptions.
            Unload();

            _dataContext = viewModel;
            _dataContext.PropertyChanged += ViewModel_PropertyChanged;
            if (_dataContext.IsLoaded)
            {
                // The scene of the first acting part is used, and no acting parts gives null,
                // which leaves no scene attached.
                Scene = _dataContext.ActingParts.Select(tp => tp.Scene).FirstOrDefault();
            }
        }

        /// <summary>
        /// _dataContext itself is kept, but its PropertyChanged handler is removed, so no further
        /// notifications arrive until LoadDataContext is called again.
        /// </summary>
        public void Unload()
        {
            if (_dataContext != null)
            {
                _dataContext.PropertyChanged -= ViewModel_PropertyChanged;    
            }

            Scene = null;
        }

        public Scene Scene
        {
            get
            {
                return _scene;
            }
            set
            {
                // Detaching comes first on every assignment, including assigning the same scene
                // again, so parts enabled for the old scene are reset before anything is rebound.
                if (_scene != null)
                {
                    _scene.MouseWheel -= Scene_MouseWheel;
                    _scene.MouseLeave -= Scene_MouseLeave;
                    _scene.OnMouseDownObject -= Scene_OnMouseDownObject;
                    _scene.OnMouseUpObject -= Scene_OnMouseUpObject;
                    _scene.OnViewerFreeformMovement -= OnTheFlyInstantMorphingHelper_Scene_OnViewerFreeformMovementObject;
                    _scene.MouseUp -= Scene_MouseUp;
                    foreach (ToothPart tp in _freeformingEnabledOnParts)
                    {
                        tp.FreeformingAllowed = false;
                    }
                    _freeformingEnabledOnParts.Clear();
                    _scene = null;
                }

                _scene = value;

                if (_scene == null)
                {
                    return;
                }

                // Each handler is removed before it is added, so only one subscription exists per
                // event even when a scene is attached repeatedly.
                _scene.OnViewerFreeformMovement -= OnTheFlyInstantMorphingHelper_Scene_OnViewerFreeformMovementObject;
                _scene.OnViewerFreeformMovement += OnTheFlyInstantMorphingHelper_Scene_OnViewerFreeformMovementObject;
                _scene.MouseUp -= Scene_MouseUp;
                _scene.MouseUp += Scene_MouseUp;
                _scene.MouseLeave -= Scene_MouseLeave;
                _scene.MouseLeave += Scene_MouseLeave;
                _scene.OnMouseDownObject -= Scene_OnMouseDownObject;
                _scene.OnMouseDownObject += Scene_OnMouseDownObject;
                _scene.OnMouseUpObject -= Scene_OnMouseUpObject;
                _scene.OnMouseUpObject += Scene_OnMouseUpObject;
                _scene.MouseWheel -= Scene_MouseWheel;
                _scene.MouseWheel += Scene_MouseWheel;
                _scene.FreeformButtons = ViewerMouseButtons.Left;
                // The left button drives a translation centred on the mouse position, and the
                // changed settings are assigned back to the scene.
                FreeformSettings fs = _scene.FreeformSettings;
                fs.type = FreeformType.Translate;
                fs.CenterPointType = FreeformCenterPointType.MousePosition;
                fs.PassiveDeformationEnabled = 0;
                fs.UseFreeformMovementGroupIds = false;
                _scene.FreeformSettings = fs;
                UpdateFreeformingAllowed();
            }
        }

        private void UpdateFreeformingAllowed()
        {
            if (_dataContext == null)
            {
                return;
            }

            foreach (ToothPart tp in _dataContext.ActingParts)
            {
                // Only parts whose flag differs are changed and recorded. For example, with
                // interaction allowed, part A at false is enabled and added, while part B already
                // true is left out of the list, so the scene setter will not reset B.
                if (tp.FreeformingAllowed != _dataContext.PartInteractionCurrentlyAllowed)
                {
                    tp.FreeformingAllowed = _dataContext.PartInteractionCurrentlyAllowed;
                    if (_dataContext.PartInteractionCurrentlyAllowed)
                    {
                        _freeformingEnabledOnParts.Add(tp);
                    }
                    else
                    {
                        _freeformingEnabledOnParts.Remove(tp);
                    }
                }
            }
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_dataContext == null)
            {
                return;
            }

            if (e.PropertyName == nameof(IInstantAnatomicToothMorphingViewModel.IsLoaded))
            {
                if (_dataContext.IsLoaded)
                {
                    Scene = _dataContext.ActingParts.Select(tp => tp.Scene).FirstOrDefault();
                }
                else
                {
                    // Unload also removes this handler, so an IsLoaded change to false is the last
                    // notification handled.
                    Unload();
                }
            }

            // The remaining notifications are ignored while the view model is not loaded.
            if (!_dataContext.IsLoaded)
            {
                return;
            }

            if (e.PropertyName == nameof(IInstantAnatomicToothMorphingViewModel.ActingParts))
            {
                Scene = _dataContext.ActingParts.Select(tp => tp.Scene).FirstOrDefault();
            }

            if (e.PropertyName == nameof(IInstantAnatomicToothMorphingViewModel.PartInteractionCurrentlyAllowed))
            {
                UpdateFreeformingAllowed();
            }
        }

        private async void Scene_MouseLeave(object? sender, EventArgs e)
        {
            // Only a drag still in progress reruns the articulator when the mouse leaves the
            // scene.
            if (_dataContext == null || !_freeforming || !_dataContext.IsLoaded)
            {
                return;
            }

            // The flag is cleared before the await so a second event cannot start another rerun,
            // and a UserBreakException from the rerun is swallowed.
            try
            {
                _freeforming = false;
                await _dataContext.AutoArticulatorViewModel.RerunArticulatorIfNecesarry(false);
            }
            catch (UserBreakException) // done by user
            {
            }
        }

        private void Scene_OnMouseDownObject(ViewerMouseEventArgs? argsMayBeNull)
        {
            // Only a left press while mouse view is not active and while at least one acting part
            // is under the cursor can start a drag, since a negative IsObjectUnderCursor result
            // counts as not under the cursor.
            if (argsMayBeNull == null || Scene == null || Scene.IsMouseViewIsActivated || _dataContext == null || !_dataContext.IsLoaded || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || _dataContext.ActingParts.All(tp => Scene.IsObjectUnderCursor(tp) < 0))
            {
                return;
            }
            // The drag direction follows the pressed part's mesial axis, and _freeforming is set
            // even when the pressed object is not a ToothPart.
            if (argsMayBeNull?.ViewerObject is ToothPart tp)
            {
                FreeformSettings fs = Scene.FreeformSettings;
                fs.Direction = tp.AxisMesial;
                Scene.FreeformSettings = fs;
            }

            _freeforming = true;
        }

        private async void Scene_OnMouseUpObject(ViewerMouseEventArgs? argsMayBeNull)
        {

            // Requires a drag begun by Scene_OnMouseDownObject, so a release without a prior
            // qualifying press does nothing.
            if (argsMayBeNull == null || Scene == null || Scene.IsMouseViewIsActivated || _dataContext == null || !_dataContext.IsLoaded || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || !_freeforming)
            {
                return;
            }
            try
            {
                _freeforming = false;
                if (argsMayBeNull != null)
                {
                    // Marks the event so later handlers skip it before the articulator rerun
                    // starts.
                    argsMayBeNull.IgnoreFurtherEvents = true;
                }

                await _dataContext.AutoArticulatorViewModel.RerunArticulatorIfNecesarry(false);
            }
            catch (UserBreakException) // done by user
            {
            }
        }

        private void OnTheFlyInstantMorphingHelper_Scene_OnViewerFreeformMovementObject(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            // Movements of objects not allowed to freeform are ignored, and others go to the view
            // model with their relative matrix.
            if (vobj == null || !vobj.FreeformingAllowed || _dataContext == null || !_dataContext.IsLoaded)
            {
                return;
            }
            _dataContext?.StartFreeformUpdate(vobj, relativeMatrix);
        }

        private void Scene_MouseUp(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_dataContext == null || !_dataContext.IsLoaded)
            {
                return;
            }
            // Runs on every mouse-up of any button while loaded, and does not depend on
            // _freeforming.
            _dataContext?.EndFreeformUpdate();
        }


        private void Scene_MouseWheel(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            bool ctrlPressed = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0;
            bool shiftPressed = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0;
            if (!ctrlPressed && !shiftPressed)
            {
                return;
            }

            if (e == null || _dataContext == null || !_dataContext.IsLoaded)
            {
                return;
            }

            double delta = Config.ApplicationSettings.OnTheFlyToothAbrasionMouseWheelAbrasionDelta;
            // The step size comes from the settings and its sign from the wheel direction, so a
            // zero Delta counts as positive. For example, with a step of 0.1, a ratio of 0.95 and
            // a positive Delta, the sum 1.05 is clamped to 1.
            double abrasionDelta = e.Delta < 0 ? -delta : delta;

            // Posterior and front ratios are stepped independently, each only when its abrasion is
            // enabled, and the true flag marks the front update.
            if (_dataContext.ToothAbrasionPosteriorEnabled)
            {
                double newPosterior = Math.Clamp(_dataContext.ToothAbrasionRatioPosterior + abrasionDelta, -1, 1);

                _dataContext.StartOrUpdateAbrasion_AllTeeth(newPosterior, false, false);
            }

            if (_dataContext.ToothAbrasionFrontEnabled)
            {
                double newFront = Math.Clamp(_dataContext.ToothAbrasionRatioFront + abrasionDelta, -1, 1);
                _dataContext.StartOrUpdateAbrasion_AllTeeth(newFront, true, false);
            }
        }
    }
}
