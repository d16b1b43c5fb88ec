/*
 * Keeps a secondary cut view in step with the main 3D scene and handles the control's buttons and
 * drag gestures. Two timers drive the sync. One copies textures, materials, opacity flags,
 * freeform settings and render effects from each primary viewer object to its clipped counterpart.
 * The other refreshes the tooth bow. Scene events add, remove or rebuild secondary objects as
 * primaries appear, vanish or change mesh. Opacity changes are queued under a lock as weak
 * references and applied later by RetryOpacityChanged. The remaining handlers switch between
 * two-point definition, move-by-click with a right-click lock, resize dragging, settings,
 * screenshots, view sync and aligning the main view to the cut rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DentalConfig;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalData;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace DentalProcessorControls {

    public partial class ToothCutView : UserControl, IDisposable, ToothCutViewController {

        #region Events
        /// <summary>
        /// Timer tick that pushes appearance from every primary in _addedViewerObjectsPrimary to
        /// its secondary, found with _cutView.GetSecondary. Each assignment is guarded by an
        /// inequality test, so unchanged values are not set again on every tick.
        /// </summary>
        private void OnUpdateSecondaryColorsTimerElapsed(object sender, EventArgs e) {
            if (IsTemporaryDisabled == true || _scene == null || _cutView == null) {
                return;
            }
            // Skipped while the scene is disposed or being serialized, so materials are not
            // touched during a save.
            if (_scene == null || _scene.IsDisposed || _scene.IsSerializingRightNow) {
                return;
            }
            // Any async task counted by AsyncAwaitHelperBase postpones the whole sync to a later
            // tick.
            if (AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0) {
                return;
            }
            // Nothing is synced while either scene is hidden. The work resumes on the first tick
            // after both are visible again.
            if (_scene.Visible == false || _cutView.SceneSecondary == null || _cutView.SceneSecondary.Visible == false) {
                return;
            }
            foreach(ViewerObject vobj in _addedViewerObjectsPrimary) {
                if (vobj == null) {
                    continue;
                }
                // Primaries with no secondary, or with a hidden one, are skipped.
                ViewerObject clippedObj = _cutView.GetSecondary(vobj);
                if (clippedObj == null || clippedObj.Visible == false) {
                    continue;
                }
                // Only in clipped-mesh mode does the secondary take over the primary's texture
                // configuration.
                if (_clippedMeshDrawingEnabled) {
                    clippedObj.SetTextureConfigurationFrom(vobj, false);
                }
                // Intersection lines get no textures in the four slots. The flags below are
                // not taken from the primary object while intersection lines are drawn.
                if (_intersectionLineDrawingEnabled) {
                    // Only the slots that are currently enabled are cleared, so empty slots are
                    // not reset on every tick.
                    for (int i = 0; i < 4; i++) {
                        if (clippedObj.IsTextureEnabled(i)) {
                            clippedObj.SetTexture(i, false, null);
                        }
                    }
                    clippedObj.UseVertexColoring = false;
                    clippedObj.LightingOverrideLightColorSettingsMaterialEnabled = false;
                }
                // The override material itself is copied in every mode. Its enabled flag and the
                // vertex colouring follow the primary only when intersection lines are off.
                if (!clippedObj.LightingOverrideLightColorSettingsMaterial.Equals(vobj.LightingOverrideLightColorSettingsMaterial)) {
                    clippedObj.LightingOverrideLightColorSettingsMaterial = vobj.LightingOverrideLightColorSettingsMaterial;
                }
                if (!_intersectionLineDrawingEnabled && clippedObj.LightingOverrideLightColorSettingsMaterialEnabled != vobj.LightingOverrideLightColorSettingsMaterialEnabled) {
                    clippedObj.LightingOverrideLightColorSettingsMaterialEnabled = vobj.LightingOverrideLightColorSettingsMaterialEnabled;
                }
                if (!_intersectionLineDrawingEnabled && clippedObj.UseVertexColoring != vobj.UseVertexColoring) {
                    clippedObj.UseVertexColoring = vobj.UseVertexColoring;
                }
                // rm and rmClipped both start from the primary's material. rmClipped switches to
                // the primary's freeform material when that is a RenderMaterial.
                RenderMaterial rm = vobj.RenderMaterial;
                RenderMaterial rmClipped = vobj.RenderMaterial;
                if (vobj.RenderMaterial_FreeformingAllowed is RenderMaterial) {
                    rmClipped = (RenderMaterial)vobj.RenderMaterial_FreeformingAllowed;
                }
                // For tooth parts, the freeform material comes from the colour config for the part
                // type unless the part carries its own. In line mode, the diffuse colour first
                // passes through OverrideColors.
                ToothPart tp = vobj as ToothPart;
                if (tp != null) {
                    if (_intersectionLineDrawingEnabled) {
                        rm.ColorDiffuse = OverrideColors(tp.PartType, rm.ColorDiffuse);
                    }
                    rmClipped = DentalData.Config.ColorParams.GetFreeformRenderMaterial(tp.PartType);
                    if (tp.RenderMaterial_FreeformingAllowed is RenderMaterial) {
                        rmClipped = (RenderMaterial)tp.RenderMaterial_FreeformingAllowed;
                    }

                }
                // The selection material replaces rm unless the viewer disables selection display.
                // The direct cast expects RenderMaterial_IsSelected to hold a RenderMaterial.
                if (vobj.IsSelected == true && vobj.Viewer.VisualizeSelectedDisabled == false) {
                    rm = (RenderMaterial)vobj.RenderMaterial_IsSelected;
                }
                if(clippedObj.FreeformingAllowed != vobj.FreeformingAllowed) {
                    clippedObj.FreeformingAllowed = vobj.FreeformingAllowed;
                }
                // Also copied when the secondary has no freeform material yet.
                if(clippedObj.RenderMaterial_FreeformingAllowed == null || clippedObj.RenderMaterial_FreeformingAllowed.Equals(vobj.RenderMaterial_FreeformingAllowed) == false) {
                    clippedObj.RenderMaterial_FreeformingAllowed = vobj.RenderMaterial_FreeformingAllowed;
                }
                // This runs after the selection check, so the freeform material wins. For example,
                // a selected tooth part with freeforming allowed and any freeform mouse button
                // configured is drawn with rmClipped, not the selection material.
                if(vobj.FreeformingAllowed == true && _scene.FreeformButtons != ViewerMouseButtons.None) {
                    rm = rmClipped;
                }
                // Lines get no specular. Emissive is added into diffuse as vectors, then adjusted
                // against the background. For example, diffuse (0.5, 0.2, 0.2) plus emissive (0.1,
                // 0.1, 0.1) gives (0.6, 0.3, 0.3) before converting back to a colour.
                if (_intersectionLineDrawingEnabled) {
                    rm.ColorSpecular = System.Drawing.Color.Black;
                    Vec4 combined = DentalHelperLib.BasicsHelper.Color.ColorToVec4(rm.ColorDiffuse) + DentalHelperLib.BasicsHelper.Color.ColorToVec4(rm.ColorEmissive);
                    rm.ColorDiffuse = DentalHelperLib.BasicsHelper.Color.VecToColor(combined);
                    AdjustIntersectionLineColorToBackground(ref rm);
                }
                if (_clipCapDrawingEnabled) {
                    rm.ColorSpecular = System.Drawing.Color.Black;
                }
                // Assigned only when the material differs, which avoids a redundant update each
                // tick.
                if(clippedObj.RenderMaterial.Equals(rm) == false) {
                    clippedObj.RenderMaterial = rm;
                }
                string rename = vobj.RenderEffectName;
                // The render effect is copied only in clipped-mesh mode and only when the
                // primary's effect name is not in renderEffectNameBlacklist. The second argument
                // is true exactly when the names differ.
                if (_clippedMeshDrawingEnabled && renderEffectNameBlacklist.Contains(rename) == false) {
                    clippedObj.SetRenderEffectFrom(vobj, clippedObj.RenderEffectName != rename);
                }
            }

            // One-shot step: on the first tick that finds a tool window host, its anchor is
            // updated from the window position. The flag then stops it from repeating.
            if(this.ToolWindowHost != null && this.initialWindowsPositionUpdateHackDone == false) {
                this.ToolWindowHost.UpdateAnchorFromWindowPosition();
                this.initialWindowsPositionUpdateHackDone = true;
            }
        }

        /// <summary>
        /// Refreshes the tooth bow under the same guards as the colour sync: not while disabled,
        /// without a live scene, during serialization, or while async tasks run.
        /// </summary>
        private void OnBowUpdateTimerElapsed(object sender, EventArgs e) {
            if (IsTemporaryDisabled == true || _scene == null || _scene.IsDisposed || _scene.IsSerializingRightNow) {
                return;
            }
            if (AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0) {
                return;
            }
            UpdateToothBow();
        }

        private void OnViewerObjectVisibilityChanged(ViewerObject vobj) {
            if (_cutView == null) {
                return;
            }
            // No property is copied here. Only a redraw of the secondary scene is requested, and
            // the next colour-sync tick picks up the state.
            _cutView.SceneSecondary.EnforceDrawSoon();
        }
        private void OnViewerObjectOpacityChanged(ViewerObject vobj) {
            if (vobj == null || _cutView == null) {
                return;
            }
            // The change is queued rather than applied. The lock guards the list shared with
            // RetryOpacityChanged. A weak reference lets a queued object be collected before the
            // queue is processed.
            lock (opacityChangedObjects) {
                opacityChangedObjects.Add(new WeakReference<ViewerObject>(vobj));
            }
            _cutView.SceneSecondary.EnforceDrawSoon();
        }
        /// <summary>
        /// Drains the queue by copying and clearing it under the lock, then works on the copy
        /// outside it, so new events can queue meanwhile. Collected objects are dropped silently.
        /// Each live one sets its secondary's opacity, and any main-view intersection curve takes
        /// the primary's opacity and triangle-sorting flag.
        /// </summary>
        private void RetryOpacityChanged() {
            List<WeakReference<ViewerObject>> l;
            lock (opacityChangedObjects) {
                l = opacityChangedObjects.ToList();
                opacityChangedObjects.Clear();
            }

            foreach (WeakReference<ViewerObject> viewerObjectRef in l) {
                if (viewerObjectRef.TryGetTarget(out ViewerObject primary)) {
                    ViewerObject secondary = _cutView.GetSecondary(primary);
                    if (secondary != null) {
                        ApplyOpacityFromPrimaryToSecondaryObject(primary, secondary);
                    }
                    if (_mainViewIntersectionCurveObjects.TryGetValue(primary, out var curveObj) && curveObj != null) {
                        curveObj.Opacity = primary.Opacity;
                        curveObj.TransparencySortingMeshTriangles = primary.TransparencySortingMeshTriangles;
                    }
                }
            }
        }
        private void ApplyOpacityFromPrimaryToSecondaryObject(ViewerObject primary, ViewerObject secondary) {
            // When the always-opaque setting is on and lines are drawn, the secondary is fully
            // opaque whatever the primary has. Otherwise it mirrors the primary, so a primary at
            // 0.4 gives a secondary at 0.4.
            if (DentalData.Config.ApplicationSettings.ToothCutViewIntersectionLinesAlwaysOpaque && _intersectionLineDrawingEnabled) {
                secondary.Opacity = 1.00;
            } else {
                secondary.Opacity = primary.Opacity;
            }
        }
        /// <summary>
        /// Re-runs the opacity rule for every pair, skipping a pair when either side is disposed.
        /// </summary>
        private void ReapplyOpacityToAllSecondaryParts() {
            foreach (ViewerObject primary in _addedViewerObjectsPrimary) {
                if (primary.IsDisposedViewerObject) {
                    continue;
                }
                ViewerObject secondary = _cutView.GetSecondary(primary);
                if (secondary == null || secondary.IsDisposedViewerObject) {
                    continue;
                }
                ApplyOpacityFromPrimaryToSecondaryObject(primary, secondary);
            }
        }
        /// <summary>
        /// Both adding and removing are ignored while temporarily disabled. Non-DicomScan objects
        /// reach AddDicomObject and RemoveDicomObject as null through the as cast.
        /// </summary>
        private void OnMainSceneViewerObjectAdded(ViewerObject vobj) {
            if (IsTemporaryDisabled) {
                return;
            }
            TryAddViewerObjectToCutview(vobj);
            AddDicomObject(vobj as DicomScan);
        }
        private void OnMainSceneViewerObjectRemoved(ViewerObject vobj) {
            if (IsTemporaryDisabled) {
                return;
            }
            RemoveFromCutview(vobj);
            RemoveDicomObject(vobj as DicomScan);
        }
        /// <summary>
        /// Only vertex or triangle changes count. A pure transform change returns early and leaves
        /// sendLaterAgainPlease as it was.
        /// </summary>
        private void OnViewerObjectMeshChanged(DentalBaseDotNet.ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease) {
            if (_cutView == null) {
                return;
            }
            if (objThatChanged == null) {
                return;
            }
            if (VertexPositionDataChanged == false && TriangleIndexDataChanged == false) {
                return;
            }
            // Past the guards the event is treated as handled, so no resend is requested.
            sendLaterAgainPlease = false;
            if (objThatChanged.IsMeshObject == false) {
                // Non-mesh objects have their shared objects removed before the secondary is
                // checked.
                RemoveSharedObjects(objThatChanged);
            }
            if (objThatChanged.IsDisposedViewerObject) {
                return;
            }
            ViewerObject secondaryObject = _cutView.GetSecondary(objThatChanged);
            // The secondary is rebuilt when it is missing or no longer shares the primary's mesh.
            if(secondaryObject == null || secondaryObject.IsSharedMeshOf(objThatChanged) == false) {
                TryAddViewerObjectToCutview(objThatChanged);
            }
            // The secondary is fetched again because TryAddViewerObjectToCutview may have replaced
            // it.
            secondaryObject = _cutView.GetSecondary(objThatChanged);
            if(secondaryObject != null && objThatChanged.IsDisposedViewerObject == false) {
                UpdateRenderEffect(_cutView.GetSecondary(objThatChanged));
            }
        }
        /// <summary>
        /// The cut position is always recomputed and the views are always updated. Clip planes and
        /// alignment listeners are updated only when ViewerDrawingViewChanged returns false.
        /// </summary>
        private void OnCutSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) {
            UpdateCutPositionFromSliders();
            if (ViewerDrawingViewChanged(_scene) == false) {
                UpdateClipPlanes();
                OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
            }
            UpdateViews(true);
        }
        /// <summary>
        /// Turns off both click modes, refreshes the tooth bow and sets the initial cut position.
        /// It then updates clip planes and views, notifies listeners, refits the cut rectangle and
        /// finally syncs the main view.
        /// </summary>
        public void OnResetViewButtonClicked(object sender, RoutedEventArgs e) {
            MoveByClickButton.IsChecked = false;
            defineByTwoPointsButton.IsChecked = false;
            UpdateToothBow();
            SetInitialCutPosition();
            UpdateClipPlanes();
            UpdateViews(true);
            OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
            UpdateCutRectangleFromCutView();
            OnViewerDrawingViewChanged(_scene);
        }
        /// <summary>
        /// Selections that are not a Tooth, or teeth without a centre, are ignored.
        /// </summary>
        public void OnToothComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            DentalData.Tooth selectedTooth = _toothCutViewSettings.toothComboBox.SelectedItem as DentalData.Tooth;
            if (selectedTooth == null || selectedTooth.Center.HasValue == false) {
                return;
            }
            SetCutsFromPosition(selectedTooth.Center.Value);
        }
        /// <summary>
        /// A null IsChecked counts as checked. Unchecking hides the rectangle and disables and
        /// unchecks the movable button. Checking re-enables it and forces it checked, overwriting
        /// any earlier choice.
        /// </summary>
        public void OnShowCutsChecked(object sender, RoutedEventArgs e) {
            if (_cutRectangle != null) {
                _cutRectangle.Visible = _toothCutViewSettings.showCutsButton.IsChecked.GetValueOrDefault(true);
            }
            if (_toothCutViewSettings.showCutsButton.IsChecked.GetValueOrDefault(true) == false) {
                _toothCutViewSettings.cutsMovableButton.IsEnabled = false;
                _toothCutViewSettings.cutsMovableButton.IsChecked = false;
            } else {
                _toothCutViewSettings.cutsMovableButton.IsEnabled = true;
                _toothCutViewSettings.cutsMovableButton.IsChecked = true;
            }
            if (_scene != null) {
                _scene.EnforceDrawSoon();
            }
        }
        #region Resize Button Dragging
        /// <summary>
        /// Capturing the mouse keeps move and up events arriving while the pointer leaves the
        /// button during the drag.
        /// </summary>
        private void OnResizeButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            mwPosStart = e.GetPosition(_ownerWindow);
            ResizeButton.CaptureMouse();
            e.Handled = true;
        }
        /// <summary>
        /// Size shrinks by the pointer delta measured against the owner window. Dragging 10 px
        /// right and 5 px down from 400×300 gives 390×295. The start point is reset after each
        /// move, so deltas do not accumulate.
        /// </summary>
        private void OnResizeButtonMouseMove(object sender, MouseEventArgs e) {
            if (ResizeButton.IsMouseCaptured == false) {
                return;
            }
            Point mwPosNow = e.GetPosition(_ownerWindow);
            double mwX = mwPosNow.X - mwPosStart.X;
            double mwY = mwPosNow.Y - mwPosStart.Y;
            SetCutViewDimensions(this.ActualWidth - mwX, this.ActualHeight - mwY);

            mwPosStart = mwPosNow;
            SettingsButton.IsChecked = false;
            UpdateCutRectangleFromCutView();
            e.Handled = true;
        }
        /// <summary>
        /// Settings are stored once per drag, on release, not on every move.
        /// </summary>
        private void OnResizeButtonMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            ResizeButton.ReleaseMouseCapture();
            e.Handled = true;
            StoreCutViewDimensionsToApplicationSettings();
        }
        #endregion Resize Button Dragging
        /// <summary>
        /// The hint stays shown even when no alignment interface exists and the method returns
        /// early. Otherwise the current matrix is saved to _alignmentEditInterfaceMatrixBackup, the
        /// interface is disabled and _commitTwoPointDefinition starts false.
        /// </summary>
        public void OnDefineByTwoPointsButtonChecked(object sender, RoutedEventArgs e) {
            MoveByClickButton.IsChecked = false;
            toothBowSlider.Visibility = Visibility.Hidden;
            HintTextBlock.Visibility = Visibility.Visible;
            HintTextBlock.Text = DentalConfig.ConfigBase.Translation["ToothCutView.DefineByClicksFirstHint"];
            
            if (_alignmentEditInterface == null) {
                return;
            }
            _alignmentEditInterfaceMatrixBackup = _alignmentEditInterface.MatrixToWorld;
            _alignmentEditInterface.Enabled = false;
            _commitTwoPointDefinition = false;
            this.DisableToothSelection = true;
            if(_scene != null) {
                _scene.Focus();
            }
        }
        /// <summary>
        /// Enters move-by-click mode. With a scene present, the scene is focused and a
        /// polygon-selection-disabled lock is taken and held in _polygonSelectionDisabledLock.
        /// </summary>
        public void OnMoveByClickButtonChecked(object sender, RoutedEventArgs e) {
            defineByTwoPointsButton.IsChecked = false;
            this.DisableToothSelection = true;
            this._alignmentEditInterface.Enabled = false;
            toothBowSlider.Visibility = Visibility.Hidden;

            HintTextBlock.Visibility = Visibility.Visible;
            HintTextBlock.Text = DentalConfig.ConfigBase.Translation["ToothCutView.MoveByClickExtraTooltip"];

            if (_scene != null) {
                _scene.Focus();
                _polygonSelectionDisabledLock = _scene.GetPolygonSelectionDisabledLock();
            }
        }
        /// <summary>
        /// The tooth bow slider comes back only when _mainwindow is set. Disposing the lock
        /// re-enables polygon selection, and the move-by-click lock is cleared.
        /// </summary>
        private void OnMoveByClickButtonUnChecked(object sender, RoutedEventArgs e) {

            this.DisableToothSelection = false;
            this._alignmentEditInterface.Enabled = true;
            if(_mainwindow == null) {
                toothBowSlider.Visibility = Visibility.Hidden;
            } else {
                toothBowSlider.Visibility = Visibility.Visible;
            }
            HintTextBlock.Visibility = Visibility.Hidden;
            HintTextBlock.Text = "";

            if (_polygonSelectionDisabledLock != null) {
                _polygonSelectionDisabledLock.Dispose();
                _polygonSelectionDisabledLock = null;
            }

            LockMoveByClick(false);
        }

        /// <summary>
        /// Only a right-button release toggles the lock. Other buttons and a null argument are
        /// ignored.
        /// </summary>
        private void OnMoveByClickButtonMouseUp(object sender, MouseButtonEventArgs e) {
            if (e == null) {
                return;
            }
            if (e.ChangedButton != MouseButton.Right) {
                return;
            }
            LockMoveByClick(!_moveByClickLocked);
        }
        /// <summary>
        /// Locking keeps the mode checked but re-enables tooth selection and releases the
        /// polygon-selection lock, with a locked icon and hint. Unlocking restores the plain icon
        /// and unchecks the button. The cut rectangle's look is refreshed in both cases.
        /// </summary>
        private void LockMoveByClick(bool on) {
            _moveByClickLocked = on;
            if (_moveByClickLocked) {
                MoveByClickButton.KeywordIcon = "movecutbyclicklocked";
                if (MoveByClickButton.IsChecked == false) {
                    MoveByClickButton.IsChecked = true;
                }
                DisableToothSelection = false;
                if (_polygonSelectionDisabledLock != null) {
                    _polygonSelectionDisabledLock.Dispose();
                    _polygonSelectionDisabledLock = null;
                }
                HintTextBlock.Text = DentalConfig.ConfigBase.Translation["ToothCutView.MoveByClickLockedText"];
            } else {
                MoveByClickButton.KeywordIcon = "movecutbyclick";
                if (MoveByClickButton.IsChecked == true) {
                    MoveByClickButton.IsChecked = false;
                }
            }
            ConfigureCutRectangleAppearance();
        }
        #region Settings Button
        public delegate void ToggleSettingsWindowDelegate(object sender, ToothCutViewSettings toothCutViewSettings);
        /// <summary>
        /// Acts as a toggle. An open settings window is emptied before closing, since a WPF element
        /// can sit in only one parent, which frees tcvSettings for the next window. A new window is
        /// placed left of the cut view: xOffset 900 with a width of 400 gives XOffset 500.
        /// </summary>
        public static void ToggleSettingsForCAD(DentalCADWindow mainwindow, ToothCutView cutView, ToothCutViewSettings tcvSettings) {
            Window hasOpen = mainwindow.IsToolWindowOpen(typeof(ToothCutViewSettings));
            if (hasOpen != null) {
                hasOpen.Content = null;
                hasOpen.Close();
                return;
            }
            var dialog = mainwindow.OpenToolWindow(new DentalToolWindowParameters(tcvSettings));
            dialog.BorderBrush = cutView.TryFindResource("FloatingWindowBorderBrush") as Brush;
            dialog.BorderThickness = (Thickness)cutView.TryFindResource("FloatingWindowBorderThickness");
            dialog.XOffset = cutView.xOffset - (int)cutView.ActualWidth;
            dialog.YOffset = cutView.yOffset;
            dialog.DockingAllowed = true;
            dialog.AnchorPositon = AnchorPositon.TopLeft;
            dialog.UpdateAnchorFromWindowPosition();
            SolidColorBrush transparentColor = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            dialog.Background = transparentColor;
        }
        /// <summary>
        /// Does nothing when no toggle delegate was supplied.
        /// </summary>
        private void OnSettingsButtonChecked(object sender, RoutedEventArgs e) {
            if(_toggleSettingsWindow == null) {
                return;
            }
            _toggleSettingsWindow(this, _toothCutViewSettings);
        }
        #endregion Settings Button
        #region Screenshot Button
        /// <summary>
        /// Takes a screenshot, then shows a notification whose action opens the screenshot editor
        /// on the application's main window.
        /// </summary>
        private void OnScreenshotButtonClicked(object sender, RoutedEventArgs e) {
            if (cutViewControl == null) {
                return;
            }
            cutViewControl.MakeScreenshot();
            SolverenNotification.Show(
                DentalConfig.ConfigBase.Translation["ToothCutView.Screenshot.Notification.Message"],
                DentalConfig.ConfigBase.Translation["ToothCutView.Screenshot.Notification.Title"],
                DentalConfig.ConfigBase.Icon["Screenshot.Icon"],
                true,
                "",
                new List<SolverenNotificationAction>() { new SolverenNotificationAction(
                    DentalConfig.ConfigBase.Translation["ToothCutView.Screenshot.Notification.Action.OpenScreenshotImageEditor"],
                    new DentalGUIHelper.RelayCommand((object o) => {
                        if(System.Windows.Application.Current.MainWindow != null) {
                            (System.Windows.Application.Current.MainWindow as IDentalCADWindow).ShowScreenshotImageEditor(o, null);
                        }
                    }),
                    false) }
                );
        }
        #endregion Screenshot Button
        #region KeepViewsSyncronized Button
        /// <summary>
        /// The icon follows the checked state. Turning sync on triggers an immediate view sync with
        /// a null scene argument.
        /// </summary>
        private void OnKeepViewsSyncronizedButtonChecked(object sender, RoutedEventArgs e) {
            KeepViewsSyncronizedButton.KeywordIcon = KeepViewsSyncronizedButton.IsChecked.GetValueOrDefault(false) ? "LockClosed" : "LockOpen";
            if (_scene == null) {
                return;
            }
            if (KeepViewsSyncronizedButton.IsChecked.GetValueOrDefault(false)) {
                OnViewerDrawingViewChanged(null);
            }
        }
        #endregion
        #region Set MainView To Cut Tool
        /// <summary>
        /// Points the main camera along the cut rectangle. Its X and Y axes become the view axes
        /// and its negative Z becomes the view direction. It centres on the rectangle and zooms to
        /// its box enlarged by a factor of 1.2, with optional animation around the change.
        /// </summary>
        private void OnSetMainViewToCutButtonClicked(object sender, RoutedEventArgs e) {
            if(_scene == null || _alignmentEditInterface == null || _cutRectangle == null) {
                return;
            }
            if (DentalData.Config.ApplicationSettings.ViewerAnimateViewChanges) {
                _scene.AnimateFrom();
            }
            _scene.SetViewAxes(
                _cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisX),
                _cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisY),
                _cutRectangle.MatrixToWorld.MultDirMatrix(-Vec3.AxisZ));
            _scene.SetViewCenter(_cutRectangle.Location);
            _scene.ZoomToBox(_cutRectangle.BoundingBoxO.GetScaled(1.2));
            if (DentalData.Config.ApplicationSettings.ViewerAnimateViewChanges) {
                _scene.AnimateTo(true);
            }
        }
        #endregion SetMainView To Cut Tool
        #region Allow Cut Manipulations
        /// <summary>
        /// The stored setting is the inverse of the button, so a checked, closed-lock button
        /// forbids external manipulation.
        /// </summary>
        private void OnAllowExternalCutManipulationsButtonChecked(object sender, RoutedEventArgs e) {
            AllowExternalCutManipulationsButton.KeywordIcon = AllowExternalCutManipulationsButton.IsChecked.GetValueOrDefault(false) ? "LockClosed" : "LockOpen";
            DentalData.Config.ApplicationSettings.ToothCutViewAllowExternalCutViewManipulation = !AllowExternalCutManipulationsButton.IsChecked.GetValueOrDefault(false);
        }
        #endregion Allow Cut Manipulations
        /// <summary>
        /// Before each context menu on the secondary scene, the application setting is copied into
        /// Viewer.ViewerShowContextMenuUseEventHandler. The menu and its position are left
        /// unchanged.
        /// </summary>
        private void OnSecondarySceneContextMenuImmediatlyBeforeShow(object sender, System.Windows.Forms.ContextMenuStrip contextMenu, ref System.Drawing.Point in_out_point_where_it_will_be_shown) {
            Viewer.ViewerShowContextMenuUseEventHandler = DentalData.Config.ApplicationSettings.ShowSolverenSearchWindowInsteadOfContextMenuIn3DViewer;
        }
        #endregion Events
    }
}
