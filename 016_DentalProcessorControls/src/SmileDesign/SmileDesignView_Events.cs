/*
 * Handles the smile design view's events: context menus, reset and outline buttons for secondary
 * views, syncing of helper planes, tooth color picking, and mouse-down dispatch in the main and
 * preview scenes. A left click in the main scene goes through `OnMouseDownObject`. That method may
 * run point registration and color picking, then does one of the following: creates a helper,
 * measures a part, adjusts an image or selects one. Color state lives in the string-keyed
 * `_smileColors` map. The pickers write base and highlight colors into it,
 * `UpdatePickedToothColorDifference` derives further entries from them, and
 * `RenderEffectProvider.UpdateSmileDesignColors(_jaw)` pushes the result to rendering. Orientation
 * state is shared through `_orientation` and `_registeredOrientation`. Secondary view index `i`
 * pairs `_secondaryViews[i]` with `SecondaryViewTransformations[i]`.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows;

using WinForms = System.Windows.Forms;
using Forms = System.Windows.Forms;
using Media = System.Windows.Media;

using DentalData;
using DentalData.SmileDesign;
using DentalConfig;
using DentalConfig.Utils;
using DentalBaseDotNet;
using DentalHelperLib;
using Button = DentalHelperLib.FormsControls.Button;
using ToggleButton = DentalHelperLib.FormsControls.ToggleButton;
using System.Windows.Controls.Primitives;
using DentalData.SmileDesign.Helpers;

namespace DentalProcessorControls.SmileDesign
{
    public partial class SmileDesignView : System.Windows.Controls.UserControl, IDisposable, ICanDropFilesToMainWindow, IHotkeyHandler, SmileDesignInterface, System.ComponentModel.INotifyPropertyChanged
    {
        #region secondary
        
        /// <summary>
        /// Adds a "HiddenObjects" submenu listing each invisible `ToothPart` of the clicked viewer,
        /// and choosing an entry makes that part visible again. Nothing is added when the sender is
        /// not a `Viewer` or when no part is hidden.
        /// </summary>
        private void SceneSecondary_OnCreateContextMenu(object sender, Forms.ToolStripItemCollection contextMenu)
        {
            if (contextMenu == null) return;
            
            var v = sender as Viewer;
            if (null == v) return;

            // `ToList` takes a snapshot of the hidden parts at the moment the menu opens, so the
            // entries do not change if visibility changes while the menu is shown.
            var hidden = v.ViewerObjects.OfType<ToothPart>().Where(x => !x.Visible).ToList();
            if (hidden.Count > 0)
            {
                var hidemenu = new Forms.ToolStripMenuItem("HiddenObjects");
                contextMenu.Add(hidemenu);

                foreach (var tp in hidden)
                {
                    // Each lambda captures its own `tp`, because since C# 5 a `foreach` variable
                    // is fresh on every iteration; every item therefore reveals only its own part.
                    var menuitem = new Forms.ToolStripMenuItem(tp.Name, null, (eventSender, args) => { tp.Visible = true; });
                    hidemenu.DropDownItems.Add(menuitem);
                }
            }
        }
        
        /// <summary>
        /// Sets only the view matrix, not the zoom, of every secondary entry whose scene is the
        /// given one. The loop index also picks the matching entry of
        /// `SecondaryViewTransformations`.
        /// </summary>
        private void ResetSecondaryViewOrientation(Scene scene)
        {
            for (int i = 0; i < _secondaryViews.Count(); i++)
            {
                if (_secondaryViews[i].SceneSecondary == scene)
                {
                    ((Viewer)scene).ViewMatrix = GetSecondaryViewResetOrientation(i);
                }
            }
        }

        /// <summary>
        /// The reset orientation is a reference rotation multiplied by the fixed per-view
        /// transform. The main viewer's current rotation is the reference when asked for, or when
        /// no orientation is registered yet; otherwise `_registeredOrientation` is used. Once an
        /// orientation is registered, secondary views therefore reset relative to it rather than to
        /// wherever the main view currently points.
        /// </summary>
        private Matrix4 GetSecondaryViewResetOrientation(int i, bool useCurrentMainAsReference = false)
        {
            if (useCurrentMainAsReference || !IsOrientationRegistered())
            {
                return ((Viewer)_scene).ViewMatrix.GetRotationMatrix3() * SecondaryViewTransformations[i];
            }
            else
            {
                return _registeredOrientation * SecondaryViewTransformations[i];
            }
        }

        /// <summary>
        /// The main scene resets to `_orientation`, and a known secondary scene to its computed
        /// orientation. Any other scene, or a null `_secondaryViews`, yields `Matrix4.Zero`, which
        /// callers receive as the view matrix unchanged.
        /// </summary>
        private Matrix4 GetViewResetOrientation(Scene scene)
        {
            if (scene == _scene)
            {
                return _orientation;
            }
            else if (_secondaryViews != null)
            {
                for (int i = 0; i < _secondaryViews.Count(); i++)
                {
                    if (_secondaryViews[i].SceneSecondary == scene)
                    {
                        return GetSecondaryViewResetOrientation(i);
                    }
                }
            }

            return Matrix4.Zero;
        }

        /// <summary>
        /// The orientation is set before `ZoomToBox`, so the box is framed along the new view
        /// direction.
        /// </summary>
        private void ResetSecondaryView(int i, ABox3 box)
        {
            ((Viewer)_secondaryViews[i].SceneSecondary).ViewMatrix = GetSecondaryViewResetOrientation(i);
            ((Viewer)_secondaryViews[i].SceneSecondary).ZoomToBox(box);
        }

        void SecondaryToolbarResetView(Button resetButton, object obj)
        {
            SecondaryToolbarResetView(resetButton, obj, false);
        }

        void SecondaryToolbarResetViewOtherSide(Button resetButton, object obj)
        {
            SecondaryToolbarResetView(resetButton, obj, true);
        }

        /// <summary>
        /// Reset with animation: `AnimateFrom` records the start state, then the matrix and zoom
        /// are set and `AnimateTo` animates toward them. With `otherSide` the orientation is
        /// followed by a rotation of pi radians (180 degrees) about the Y axis, showing the model
        /// from the opposite side. After fitting the box of interest the zoom factor is halved.
        /// </summary>
        void SecondaryToolbarResetView(Button resetButton, object obj, bool otherSide)
        {
            var scene = (Scene)obj;

            GetBoxOfInterest(null);
            ((Viewer)scene).AnimateFrom();
            if (!otherSide)
            {
                ((Viewer)scene).ViewMatrix = GetViewResetOrientation(scene);
            }
            else
            {
                ((Viewer)scene).ViewMatrix = GetViewResetOrientation(scene) * Matrix4.Rotation(new Vec3(0, 1, 0), Math.PI);
            }
            ((Viewer)scene).ZoomToBox(GetBoxOfInterest(null));
            ((Viewer)scene).ZoomFactor *= 0.5;
            ((Viewer)scene).AnimateTo(true);
        }

        /// <summary>
        /// Stores the button state per scene in `_secondaryViewOutlineState`, toggles the outline
        /// effect and refreshes measurements. When turned on, outline colors are applied by
        /// `UpdateTeethOutlineColor`. When turned off, each `ToothPart` in that viewer gets back
        /// the diffuse color of its part type's render material.
        /// </summary>
        void SecondaryToolbarOutlineToggle(ToggleButton outlineButton, object obj)
        {
            var scene = (Scene)obj;

            _secondaryViewOutlineState[scene] = outlineButton.Checked;
            RenderEffectProvider.SetOutline(scene, outlineButton.Checked);
            UpdateMeasurements();

            if (outlineButton.Checked)
            {
                UpdateTeethOutlineColor();
            }
            else
            {
                foreach (var tp in ((Viewer)scene).ViewerObjects.OfType<ToothPart>())
                {
                    tp.ColorDiffuse = ColorParams.GetRenderMaterial(tp.PartType).ColorDiffuse;
                }
            }
        }

        /// <summary>
        /// Same as the WinForms toggle handler, for a WPF `ToggleButton`. `IsChecked` is a nullable
        /// bool and both `.Value` and the cast throw `InvalidOperationException` when it is null,
        /// so the button must not be in the indeterminate state.
        /// </summary>
        void SecondaryToolbarOutlineToggleWPF(System.Windows.Controls.Primitives.ToggleButton outlineButton, object obj)
        {
            var scene = (Scene)obj;

            _secondaryViewOutlineState[scene] = outlineButton.IsChecked.Value;
            RenderEffectProvider.SetOutline(scene, (bool)outlineButton.IsChecked);
            UpdateMeasurements();

            if (outlineButton.IsChecked.Value)
            {
                UpdateTeethOutlineColor();
            }
            else
            {
                foreach (var tp in ((Viewer)scene).ViewerObjects.OfType<ToothPart>())
                {
                    tp.ColorDiffuse = ColorParams.GetRenderMaterial(tp.PartType).ColorDiffuse;
                }
            }
        }

        #endregion

        #region disposing

        /// <summary>
        /// Turns off the preview light before running the `Dispose(bool)` cleanup, then suppresses
        /// finalization, because disposal is already done.
        /// </summary>
        public
        void Dispose()
        {
            TurnOffPreviewLightIfOpen();

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region helpers

        /// <summary>
        /// Unit vector along the main viewer's Z view axis.
        /// </summary>
        private Vec3 GetDepth()
        {
            return ((Viewer)_scene).ViewAxisZ.GetNormalized();
        }

        /// <summary>
        /// Callback handed to every helper constructor in this file and called when a helper
        /// changes. Proportion guides and free planes only get an angle label relative to the first
        /// `HelperPlaneHorizontal`. Every other helper type rotates the shared `_orientation`
        /// unless orientation is locked, and passes the relative rotation on to all helpers except
        /// `_lipCurve`. The check compares exact runtime types, so a subclass of either type takes
        /// the second branch.
        /// </summary>
        public void SyncHelpers(Helper helper, Matrix4 orientationRelative)
        {
            var t = helper.GetType();
            if (t == typeof(HelperProportionGuide) || t == typeof(HelperPlaneFree))
            {
                // NaN stands for "no horizontal plane found"; in that case no angle label is
                // written when the angle display setting is on.
                Vec3 axisPlaneOfGuide = Vec3.NaN;
                foreach (var o in Helpers)
                {
                    if (o is HelperPlaneHorizontal)
                    {
                        axisPlaneOfGuide = o.OrientationControlLocation() - o.CenterControlLocation();
                        break;
                    }
                }

                if (Config.ApplicationSettings.SmileDesignShowAngleToReference)
                {
                    if (axisPlaneOfGuide.isNaN_Or_Infinity) return;

                    var h = helper.OrientationControlLocation() - helper.CenterControlLocation();
                    // Converts radians to degrees and formats them with one decimal. For example,
                    // an inner angle of pi/4 gives 45, shown as "45.0°", and 0.05 radians gives
                    // about 2.86, shown as "2.9°".
                    var newvalue = 180 * axisPlaneOfGuide.CalculateInnerAngle(h) / Math.PI;
                    helper.AngleDisplay = newvalue.ToString("##0.0") + "°";
                }
            }
            else 
            {
                // A locked orientation keeps `_orientation` fixed, but the helpers below are still
                // synced.
                if (orientationLocked.IsChecked == false) { _orientation *= orientationRelative; }

                foreach (var o in Helpers)
                {
                    if (o != _lipCurve)
                    {
                        o.SyncOrientation(helper, orientationRelative);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the selection is not an `Image2DPart`.
        /// </summary>
        private Image2DPart CurrentImage()
        {
            return ImageList.SelectedItem as Image2DPart;
        }

        /// <summary>
        /// Places the smile image at its depth, then its clippings, then the retracted image at its
        /// own depth.
        /// </summary>
        private void PlaceImages()
        {
            SetImageDepth(_smileImage, SmileImageDepth, false);
            PlaceSmileImageClippings();
            SetImageDepth(_retractedImage, RetractedImageDepth, false);
        }

        /// <summary>
        /// Unchecks all three color picking toggles after a mouse-up, so that each pick mode lasts
        /// for one click.
        /// </summary>
        void OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (standardColorPipette.IsChecked == true)
            {
                standardColorPipette.IsChecked = false;
            }
            if (ToothColorPickerHighlight.IsChecked == true)
            {
                ToothColorPickerHighlight.IsChecked = false;
            }
            if (ToothColorPickerBase.IsChecked == true)
            {
                ToothColorPickerBase.IsChecked = false;
            }
        }

        /// <summary>
        /// Chooses the axis used to decide whether a part blocks the view. The part's own occlusal
        /// axis is used when usable. Otherwise a single tooth supplies its axis, and several teeth
        /// supply the normalized sum of their valid axes, but only when `IsUpper` is known. For
        /// example, tooth axes (0,1,0) and (0,1,0) sum to (0,2,0), which normalizes to (0,1,0).
        /// Zero is returned for a null part, no teeth, or unknown `IsUpper`, and the caller skips
        /// zero and NaN results.
        /// </summary>
        private static Vec3 GetAxisOcclusalOfPartForAutoHideViewObstructions(ToothPart tp)
        {
            if (null == tp) return Vec3.Zero;

            var result = tp.AxisOcclusal;

            if (result.isNaN_Or_Infinity || result.isZeroVector)
            {
                var teeth = tp.Teeth;
                if (teeth.Count == 0) return Vec3.Zero;
                else if (teeth.Count == 1)
                {
                    result = teeth[0].AxisOcclusal;
                }
                else
                {
                    if (!tp.IsUpper.HasValue) return Vec3.Zero;
                    result = Vec3.Zero;
                    foreach (var tooth in teeth)
                    {
                        var axis = tooth.AxisOcclusal;
                        if (!axis.isNaN_Or_Infinity)
                        {
                            result += axis;
                        }
                    }
                    result.Normalize();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs at the start of each frame of a secondary viewer. When auto-hide is checked, it
        /// sets the visibility of each part of interest's secondary copy. When auto-hide is off, it
        /// returns without touching visibility. Only viewers that belong to a secondary view entry
        /// are handled.
        /// </summary>
        void OnSecondarySceneBeginFrame(Viewer viewer)
        {
            if (_secondaryViews == null || AutoHideViewObstructionsCheckBox == null || viewer == null || !viewer.IsInitialized) { return; }

            if (AutoHideViewObstructionsCheckBox.IsChecked == false) { return; }

            var parent = _secondaryViews.FirstOrDefault(x => x != null && x.SceneSecondary == viewer);
            if (null == parent) return;

            var objectsOfInterest = GetSecondaryViewObjectsOfInterest();
            var direction = viewer.ViewDirection;
            // Falls back to a zero vector when the direction cannot be normalized; every dot
            // product is then 0, which is below the threshold, so all parts stay visible.
            var direction1 = direction.GetNormalizedOrDefault(Vec3.Zero);

            foreach (var item in objectsOfInterest)
            {
                // Images are never hidden. Any other item that is not a `ToothPart` becomes a null
                // `tp`, gets a zero axis and is skipped.
                if (item is DentalData.Image2DPart) continue;
                var tp = item as ToothPart;
                var axisOcclusal = GetAxisOcclusalOfPartForAutoHideViewObstructions(tp);
                if (axisOcclusal.isNaN_Or_Infinity || axisOcclusal.isZeroVector) continue;
                var opartOfInterest = parent.GetSecondary(item);
                if (null == opartOfInterest) continue;
                var direction2 = axisOcclusal;
                // A part is hidden when its occlusal axis points within roughly 37 degrees of the
                // view direction (dot product of at least 0.8 against the unit view direction), so
                // parts facing the camera that way stop blocking the view. This uses the axis
                // computed above, which falls back to the teeth when the part's own axis is
                // unusable.
                opartOfInterest.Visible = direction2.Dot(direction1) < 0.8;
            }
        }
        /// <summary>
        /// Acts only on a plain left click with no other mouse button held. In measurement mode,
        /// clicking a secondary tooth of interest measures the main-scene part it maps to through
        /// `_sharedToothPartParentMap`, and stops further event handling for that click.
        /// </summary>
        private void OnMouseDownObjectSecondary(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null) return;
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left) return;
            if ((System.Windows.Forms.Control.MouseButtons & (~System.Windows.Forms.MouseButtons.Left)) != 0) return;
            ToothPart tp = argsMayBeNull.ViewerObject as ToothPart;
            if (showMeasurement.IsChecked == true && tp != null && GetPartTypesOfInterest().Contains(tp.PartType))
            {
                ClearMeasurements();
                MeasurePart(_sharedToothPartParentMap[tp]);
                argsMayBeNull.IgnoreFurtherEvents = true;
            }
        }
        /// <summary>
        /// Loads the pipette and palette standard colors from `_smileColors` only when they are not
        /// yet set and a stored value exists. The stored base and highlight colors are then shown
        /// in the HSL pickers as opaque RGB, dropping alpha, and the render colors are refreshed.
        /// </summary>
        private void UpdatePickerColors()
        {
            if(_standardColorFromPipette == null && _smileColors.ContainsKey("StandardColorFromPipette"))
            {
                // when project is loaded but plugin is not yet used in this session
                _standardColorFromPipette = ColorProvider.GetWindowsMediaColor(_smileColors["StandardColorFromPipette"]);
            }
            if(_standardColorFromPalette == null && _smileColors.ContainsKey("StandardColorFromPalette"))
            {
                _standardColorFromPalette = ColorProvider.GetWindowsMediaColor(_smileColors["StandardColorFromPalette"]);
            }
            System.Drawing.Color cText = _smileColors["SmileDesignPickedToothColorBase"];
            BaseHSL.Color = System.Windows.Media.Color.FromRgb(cText.R, cText.G, cText.B);
            cText = _smileColors["SmileDesignPickedToothColorHighlight"];
            HighlightHSL.Color = System.Windows.Media.Color.FromRgb(cText.R, cText.G, cText.B);
            RenderEffectProvider.UpdateSmileDesignColors(_jaw);
        }

        private void UpdatePickedToothColorDifference()
        {
            // The result of `ArgbDifference` is ORed with `0xff000000` to force full alpha.
            // `unchecked` is needed because that literal is larger than `int.MaxValue`, and
            // casting it to `int` gives the negative value with the top byte set.
            var argb = ArgbDifference(_smileColors["SmileDesignPickedToothColorHighlight"].ToArgb(), _smileColors["SmileDesignPickedToothColorBase"].ToArgb()) | unchecked((int)0xff000000);
            _smileColors["SmileDesignPickedToothColorDifference"] = ColorFromArgb(argb);
            Config.ColorParams.GetColorDefinition("SmileDesignDefaultPreviewColor");
            // The specular and ambient entries are re-read from color config on every update, not
            // kept from earlier values.
            _smileColors["SmileDesignColorSpecular"] = ColorParams.GetColor("SmileDesignColorSpecular");
            _smileColors["SmileDesignColorAmbient"] = ColorParams.GetColor("SmileDesignColorAmbient");
            RenderEffectProvider.UpdateSmileDesignColors(_jaw);
        }

        /// <summary>
        /// If either the base or the highlight entry is missing, both are reset to the configured
        /// preview defaults, so the pair always comes from one source. The difference entry is then
        /// derived from them, and it requires both keys to exist.
        /// </summary>
        public void InitializePreviewToothColors()
        {
            if (!_smileColors.ContainsKey("SmileDesignPickedToothColorBase") || !_smileColors.ContainsKey("SmileDesignPickedToothColorHighlight"))
            {
                // when project is loaded but plugin is not yet used in this session
                _smileColors["SmileDesignPickedToothColorBase"] = ColorParams.GetColor("SmileDesign.Color.PreviewToothColorBase");
                _smileColors["SmileDesignPickedToothColorHighlight"] = ColorParams.GetColor("SmileDesign.Color.PreviewToothColorHighlight");
            }
            UpdatePickedToothColorDifference(); // hack to initialize preview colors of smiledesign
        }

        /// <summary>
        /// Stores the new base color as opaque RGB and recomputes derived colors. If the selected
        /// visual setup carries the color-picker-preview attribute, it is re-committed. When
        /// enabled, a paste-ready code snippet is copied to the clipboard, and the tooth effect is
        /// updated when the custom expander is open. A null `source` skips only the tooth-effect
        /// update, and all scenes are redrawn at the end.
        /// </summary>
        public void BaseChanged(object source, System.Windows.Media.Color c)
        {
            _smileColors["SmileDesignPickedToothColorBase"] = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
            UpdatePickedToothColorDifference();

            if (_visualSetupLibrary != null && _visualSetupLibrary.GetSetupsByAttribute("SmileDesignColorPickerPreview").Contains(PreviewTabVisualSetupSelection.SelectedItem))
            {
                ((DentalData.SmileDesign.VisualSetupLibrary.VisualSetup)(PreviewTabVisualSetupSelection.SelectedItem)).commit(_scene, _jaw, VisualSetupMetaInterpreter);
            }

            if (ApplicationSettings.SmileDesignAutoCopyColorSettingsToClipboardOnSliderChange)
            {
                var cc = _smileColors["SmileDesignPickedToothColorBase"];
                var ch = _smileColors["SmileDesignPickedToothColorHighlight"];
                // The snippet uses the placeholder key "XX" and the RGB values of both the base
                // and the highlight color, whichever one changed.
                DentalConfig.ClipboardHelper.SetClipboardData(string.Format("// Color definition start\nvc=\"XX\";\ncolorMappingBase[vc] = System.Drawing.Color.FromArgb({0},{1},{2});\ncolorMappingHighlight[vc] = System.Drawing.Color.FromArgb({3},{4},{5});\n//color definition end\n\n",
                    cc.R, cc.G, cc.B, ch.R, ch.G, ch.B), true);
            }

            if (ApplicationSettings.SmileDesignSupportSmileDesignToothEffect && exColCustom != null && exColCustom.IsExpanded == true && source != null)
            {
                UpdateSmileDesignSupportSmileDesignToothEffectAfterCustomColorChange();
            }
            EnforceDrawNowForAll(); // important, because, otherwise the fog effect is not updated to the selected color
        }

        /// <summary>
        /// Mirror of `BaseChanged` for the highlight color, with the same steps in the same order.
        /// </summary>
        public void HighlightChanged(object source, System.Windows.Media.Color c)
        {
            _smileColors["SmileDesignPickedToothColorHighlight"] = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
            UpdatePickedToothColorDifference();

            if (_visualSetupLibrary != null && _visualSetupLibrary.GetSetupsByAttribute("SmileDesignColorPickerPreview").Contains(PreviewTabVisualSetupSelection.SelectedItem))
            {
                ((DentalData.SmileDesign.VisualSetupLibrary.VisualSetup)(PreviewTabVisualSetupSelection.SelectedItem)).commit(_scene, _jaw, VisualSetupMetaInterpreter);
            }

            if (ApplicationSettings.SmileDesignAutoCopyColorSettingsToClipboardOnSliderChange)
            {
                var cc = _smileColors["SmileDesignPickedToothColorBase"];
                var ch = _smileColors["SmileDesignPickedToothColorHighlight"];
                DentalConfig.ClipboardHelper.SetClipboardData(string.Format("// Color definition start\nvc=\"XX\";\ncolorMappingBase[vc] = System.Drawing.Color.FromArgb({0},{1},{2});\ncolorMappingHighlight[vc] = System.Drawing.Color.FromArgb({3},{4},{5});\n//color definition end\n\n",
                    cc.R, cc.G, cc.B, ch.R, ch.G, ch.B), true);
            }


            if (ApplicationSettings.SmileDesignSupportSmileDesignToothEffect && exColCustom != null && exColCustom.IsExpanded == true && source != null)
            {
                UpdateSmileDesignSupportSmileDesignToothEffectAfterCustomColorChange();
            }
            EnforceDrawNowForAll(); // important, because, otherwise the fog effect is not updated to the selected color
        }

        /// <summary>
        /// Maps the base picker color through `colStandardSliderAdjustColor` into "NewToothColor"
        /// and the highlight color into "OldToothColor". It then redraws only the main scene, not
        /// the secondary views.
        /// </summary>
        private void UpdateSmileDesignSupportSmileDesignToothEffectAfterCustomColorChange()
        {
            if (ApplicationSettings.SmileDesignSupportSmileDesignToothEffect && exColCustom != null && exColCustom.IsExpanded == true)
            {
                var x = colStandardSliderAdjustColor(BaseHSL.Color);
                var y = colStandardSliderAdjustColor(HighlightHSL.Color);
                _smileColors["NewToothColor"] = ColorProvider.GetColorSystemDrawing(x);
                _smileColors["OldToothColor"] = ColorProvider.GetColorSystemDrawing(y);
                RenderEffectProvider.UpdateSmileDesignColors(_jaw);
                _scene.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Checks the main scene and the list for null, but expects every entry of
        /// `_secondaryViews` to have a non-null `SceneSecondary`.
        /// </summary>
        private void EnforceDrawNowForAll()
        {
            if (_scene != null)
            {
                _scene.EnforceDrawNow();
            }
            if (_secondaryViews != null)
            {
                foreach (var s in _secondaryViews)
                {
                    s.SceneSecondary.EnforceDrawNow();
                }
            }
        }

        /// <summary>
        /// Samples the color under the mouse; a null result leaves all state unchanged. The sample
        /// is stored as both a WPF and a WinForms color and painted as the picker's background.
        /// With the tooth effect enabled, it goes straight into "OldToothColor"; otherwise it is
        /// applied through `colStandardSliderChanged`.
        /// </summary>
        private void UpdateStandardColorByPipetteContent(DentalData.Scene scene)
        {
            var c = GetColorAtMouseLocation(scene);
            if (c != null)
            {
                _standardColorFromPipette = ColorUtil.ToWPFColor(c.Value);
                _smileColors["StandardColorFromPipette"] = ColorUtil.ToWinformsColor(_standardColorFromPipette.Value);
                standardColorPickerForPipette.Background = ColorUtil.ToBrush(c.Value);
                if (ApplicationSettings.SmileDesignSupportSmileDesignToothEffect)
                {
                    _smileColors["OldToothColor"] = ColorProvider.GetColorSystemDrawing((System.Windows.Media.Color)_standardColorFromPipette);
                    RenderEffectProvider.UpdateSmileDesignColors(_jaw);
                    _scene.EnforceDrawNow();
                }
                else
                {
                    colStandardSliderChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Tries the base picker, then the highlight picker, then the standard pipette, and stops
        /// at the first one that succeeds. If the pipette is checked while its color list has no
        /// selection, the pipette is unchecked instead of sampling.
        /// </summary>
        void PickColor(DentalData.Scene scene, ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null) return;
            if (ToothColorPickerBase.IsChecked == true)
            {
                if(PickCustomColor(false, scene, argsMayBeNull)) return;
            }
            if (ToothColorPickerHighlight.IsChecked == true)
            {
                if (PickCustomColor(true, scene, argsMayBeNull)) return;
            }
            if (standardColorPipette.IsChecked == true)
            {
                if (standardColorPickerForPipette.SelectedItem != null)
                {
                    UpdateStandardColorByPipetteContent(scene);
                    return;
                }
                else standardColorPipette.IsChecked = false;
            }
        }

        /// <summary>
        /// `OnMouseDownObjectToothColorPick` writes into the key chosen by `highlight`. Only on
        /// success are derived colors, pickers, the preview setup and the tooth effect updated, and
        /// true is returned to stop `PickColor`.
        /// </summary>
        bool PickCustomColor(bool highlight, DentalData.Scene scene, ViewerMouseEventArgs argsMayBeNull)
        {
            if (OnMouseDownObjectToothColorPick(scene, argsMayBeNull, highlight ? "SmileDesignPickedToothColorHighlight" : "SmileDesignPickedToothColorBase"))
            {
                UpdatePickedToothColorDifference();
                UpdatePickerColors();
                if(_visualSetupLibrary != null && _visualSetupLibrary.GetSetupsByAttribute("SmileDesignColorPickerPreview").Contains(PreviewTabVisualSetupSelection.SelectedItem))
                {
                    ((DentalData.SmileDesign.VisualSetupLibrary.VisualSetup)(PreviewTabVisualSetupSelection.SelectedItem)).commit(_scene, _jaw, VisualSetupMetaInterpreter);
                }
                
                if (ApplicationSettings.SmileDesignSupportSmileDesignToothEffect && exColCustom != null && exColCustom.IsExpanded == true)
                {
                    UpdateSmileDesignSupportSmileDesignToothEffectAfterCustomColorChange();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// In the side-by-side preview scene, a plain left click only picks colors.
        /// </summary>
        void OnMouseDownObjectPreview(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null) return;
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left) return;
            if ((System.Windows.Forms.Control.MouseButtons & (~System.Windows.Forms.MouseButtons.Left)) != 0) return;
            PickColor(_sideBySideViewPreview.SceneSecondary, argsMayBeNull);
        }

        /// <summary>
        /// Left clicks in the main scene are ignored while `_scene` is missing or mouse view
        /// control is active. Otherwise point registration and color picking both get a chance
        /// first. After that, exactly one branch runs, in this order: helper placement,
        /// measurement, image adjustment, image selection.
        /// </summary>
        void OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null) return;
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left) return;
            if ((System.Windows.Forms.Control.MouseButtons & (~System.Windows.Forms.MouseButtons.Left)) != 0) return;
            ToothPart tp = argsMayBeNull.ViewerObject as ToothPart;
            Image2DPart img = argsMayBeNull.ViewerObject as Image2DPart;
            if (null == _scene || _scene.IsMouseViewIsActivated) return;

            // Tests the points flag with a bitwise AND, so a combined registration mode that
            // includes points still reaches `OnMouseDownObjectRegistration`.
            if ((_imageRegistationMode & RegistrationModes.Points) == RegistrationModes.Points)
            {
                OnMouseDownObjectRegistration(argsMayBeNull);
            }
            PickColor(_scene, argsMayBeNull);

            if (addHorizontal.IsChecked == true || addVertical.IsChecked == true || addFree.IsChecked == true || proportionGuide.IsChecked == true)
            {
                var objectsOfInterest = GetObjectsOfInterest();
                GetCenterOfInterest(objectsOfInterest);
                GetBoxOfInterest(objectsOfInterest);
                // The click point is projected to `HelperDepth` before the helper is created
                // there.
                var normalWS = argsMayBeNull.ObjectPartInfo.LocationGlobal; normalWS = ProjectToViewDepth(normalWS, HelperDepth, false);

                Helper helper = null;
                // If several add toggles are checked, vertical wins over horizontal, then free,
                // then proportion guide. All four are cleared afterwards, so each click adds at
                // most one helper.
                if (addVertical.IsChecked == true) helper = new HelperPlaneVertical(_scene, normalWS, _orientation, DeleteHelper, SyncHelpers);
                else if (addHorizontal.IsChecked == true) helper = new HelperPlaneHorizontal(_scene, normalWS, _orientation, DeleteHelper, SyncHelpers);
                else if (addFree.IsChecked == true) helper = new HelperPlaneFree(_scene, normalWS, _orientation, DeleteHelper, SyncHelpers);
                else if (proportionGuide.IsChecked == true)
                {
                    // `as` yields null when the selected item is not a `ProportionGuide`; that
                    // null is passed on to the constructor.
                    helper = new HelperProportionGuide(ProportionGuideSelection.SelectedItem as DentalData.SmileDesign.ProportionGuideLibrary.ProportionGuide, _scene, normalWS, _orientation, DeleteHelper, SyncHelpers);
                }
                if (helper != null)
                {
                    AddHelper(helper);
                    helper.Editable = true;
                }

                addHorizontal.IsChecked = false;
                addVertical.IsChecked = false;
                addFree.IsChecked = false;
                proportionGuide.IsChecked = false;
                argsMayBeNull.IgnoreFurtherEvents = true;
            }
            else if (showMeasurement.IsChecked == true && tp != null)
            {
                // Unlike the secondary-view handler, the clicked part itself is measured, with no
                // mapping through `_sharedToothPartParentMap`.
                if (GetPartTypesOfInterest().Contains(tp.PartType))
                {
                    ClearMeasurements();
                    MeasurePart(argsMayBeNull.ViewerObject as ToothPart);
                    argsMayBeNull.IgnoreFurtherEvents = true;
                }
            }
            else if (AdjustImageButton.IsChecked == true && img != null)
            {
                // Only the image selected in `ImageList` can be adjusted. Any existing adjustment
                // marker is torn down first, so clicking again restarts adjustment at the new
                // point.
                if (img == CurrentImage())
                {
                    if (_adjustImageMarkerMove != null)
                    {
                        DeinitAdjustImage();
                    }
                    InitAdjustImage(argsMayBeNull.ObjectPartInfo.LocationGlobal, Vec3.NaN);
                }
            }
            else if (ImageTab.IsSelected && img != null)
            {
                // On the image tab, clicking an image selects it in the list, and `CurrentImage`
                // then returns that image.
                ImageList.SelectedItem = img;
            }
        }
        #endregion
    }
}
