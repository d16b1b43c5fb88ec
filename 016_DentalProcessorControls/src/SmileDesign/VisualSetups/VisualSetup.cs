/*
 * Describes a named, XML-serializable set of view and rendering options for the Smile Design
 * scene, and applies them to a model, scene and jaw. A setup can inherit from another one named by
 * BasedOn: Apply first folds the whole parent chain into one setup through Merge, then applies
 * that result. Apply sets the camera view, mouth shadow and shading, draw modes, per-part options
 * from PartSetups, the zoom to the visible parts and animation, and the part setups must run
 * before the zoom that uses their bounds. CleanUp reverts some of those changes on the model
 * afterwards. The computed scene bounds sit in a static field that every instance shares.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// Most options are nullable; Merge and Apply treat null as "not set here", so a value can come
    /// from the parent setup instead.
    /// </summary>
    public class VisualSetup : IMergeable<VisualSetup>, IDisposable
    {
        /// <summary>
        /// Key of the setup, also used to look up its translated DisplayName.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; } = null;

        /// <summary>
        /// Name of the setup to inherit from; Parent resolves it through VisualSetupManager when no
        /// parent object was set directly.
        /// </summary>
        [XmlAttribute]
        public string BasedOn { get; set; } = null;

        private ViewMatrixType? _viewMatrixType = null;
        /// <summary>
        /// Null leaves the current scene view unchanged in Apply; each other value picks one of the
        /// cases in Apply's switch.
        /// </summary>
        public ViewMatrixType? ViewMatrixType
        {
            get => _viewMatrixType;
            set => _viewMatrixType = value;
        }

        private bool? _isZoomToSceneEnabled = null;
        public bool? IsZoomToSceneEnabled
        {
            get => _isZoomToSceneEnabled;
            set => _isZoomToSceneEnabled = value;
        }

        /// <summary>
        /// When set, ApplyPartSetups scales the computed scene bounds by this vector before any
        /// zoom uses them.
        /// </summary>
        public Vec3? SceneBoxScale { get; set; } = null;

        private bool? _isSmileImageInBackground = null;
        public bool? IsSmileImageInBackground
        {
            get => _isSmileImageInBackground; set => _isSmileImageInBackground = value;
        }

        private bool? _isMouthShadowVisible = null;
        /// <summary>
        /// Apply sets the mouth part's CastShadow to true only when this is true, so both null and
        /// false turn the shadow off.
        /// </summary>
        public bool? IsMouthShadowVisible
        {
            get => _isMouthShadowVisible; set => _isMouthShadowVisible = value;
        }

        private bool? _isMouthShadingEnabled = null;
        /// <summary>
        /// Only takes effect when the application setting for mouth shading on preview is also on.
        /// </summary>
        public bool? IsMouthShadingEnabled
        {
            get => _isMouthShadingEnabled; set => _isMouthShadingEnabled = value;
        }

        private bool? _isPerspectiveImageViewerModeEnabled = null;
        public bool? IsPerspectiveImageViewerModeEnabled
        {
            get => _isPerspectiveImageViewerModeEnabled;
            set => _isPerspectiveImageViewerModeEnabled = value;
        }

        private SmileDesignDrawMode? _sDDrawMode = null;
        public SmileDesignDrawMode? SDDrawMode
        {
            get => _sDDrawMode; set => _sDDrawMode = value;
        }

        private RenderEffectDrawMode? _reDrawMode = null;
        public RenderEffectDrawMode? REDrawMode
        {
            get => _reDrawMode; set => _reDrawMode = value;
        }

        private bool? _isOrientationLocked = null;
        /// <summary>
        /// When this resolves to true, Apply and CleanUp leave both view-button flags on the main
        /// window untouched.
        /// </summary>
        public bool? IsOrientationLocked
        {
            get => _isOrientationLocked; set => _isOrientationLocked = value;
        }

        private bool? _isAnimationEnabled = null;
        public bool? IsAnimationEnabled
        {
            get => _isAnimationEnabled; set => _isAnimationEnabled = value;
        }

        private int? _animationDuration = null;
        /// <summary>
        /// Milliseconds passed to AnimateTo; null, zero or negative values fall back to the 750
        /// default.
        /// </summary>
        public int? AnimationDuration
        {
            get => _animationDuration; set => _animationDuration = value;
        }

        /// <summary>
        /// Backing store shared by PartSetups and PartSetupsXmlAttribute, so code and XML
        /// serialization see the same array.
        /// </summary>
        private PartSetup[]? _partSetups = null;

        [XmlIgnore]
        public IEnumerable<PartSetup>? PartSetups
        {
            // The setter copies any sequence into a new array, so later changes to the caller's
            // collection are not seen here.
            get => _partSetups;
            set => _partSetups = value?.ToArray() ?? null;
        }

        /// <summary>
        /// Serialized under the element name PartSetups, because the IEnumerable property is
        /// excluded from XML.
        /// </summary>
        [XmlElement(ElementName = nameof(PartSetups))]
        public PartSetup[]? PartSetupsXmlAttribute
        {
            get => _partSetups;
            set => _partSetups = value;
        }

        /// <summary>
        /// Restricts which visible parts count toward the zoom bounds; null means every visible
        /// tooth part counts.
        /// </summary>
        [XmlElement]
        public SmileDesignObjectIdentifier[] FocusObjects { get; set; } = null;

        /// <summary>
        /// Looks up Name in the configured translation table.
        /// </summary>
        public string DisplayName => DentalConfig.ConfigBase.Translation[Name];

        private VisualSetup? _parent = null;

        [XmlIgnore]
        public VisualSetup Parent
        {
            // A parent object set directly wins; otherwise the setup named by BasedOn is fetched
            // from the manager on each read.
            get => _parent ?? VisualSetupManager.Instance[BasedOn];
            set => _parent = value;
        }

        private bool? _areCustomViewButtonsEnabled = null;
        public bool? AreCustomViewButtonsEnabled
        {
            get => _areCustomViewButtonsEnabled; set => _areCustomViewButtonsEnabled = value;
        }

        private bool? _areDefaultViewButtonsEnabled = null;
        public bool? AreDefaultViewButtonsEnabled
        {
            get => _areDefaultViewButtonsEnabled; set => _areDefaultViewButtonsEnabled = value;
        }


        private bool? _drawToImageEnforceClearColorAlphaToZero = null;
        public bool? DrawToImageEnforceClearColorAlphaToZero
        {
            get => _drawToImageEnforceClearColorAlphaToZero; set => _drawToImageEnforceClearColorAlphaToZero = value;
        }

        private bool? _forceUpdateOfValueSettingsRenderEffects = null;
        public bool? ForceUpdateOfValueSettingsRenderEffects
        {
            get => _forceUpdateOfValueSettingsRenderEffects; set => _forceUpdateOfValueSettingsRenderEffects = value;
        }



        /// <summary>
        /// Used by Apply when AnimationDuration is missing or not positive.
        /// </summary>
        protected static readonly int _defaultAnimationDuration = 750;

        /// <summary>
        /// Resolves inheritance recursively: the merged setup takes its own Parent from the
        /// grandparent, so each call folds one more level until Parent is null, and only that fully
        /// merged setup runs the body below.
        /// </summary>
        public virtual void Apply(SmileDesignModel model, Scene scene, Jaw jaw)
        {
            VisualSetup merged = Parent;
            if (merged != null)
            {
                Merge(merged).Apply(model, scene, jaw);
                return;
            }

            if (model == null)
                return;

            // Called before anything changes, with AnimateTo at the end, so the scene can animate
            // between the two states.
            if (IsAnimationEnabled == true)
                scene.AnimateFrom();

            // Pushes the smile image to one unit in front of the retracted image depth, placing it
            // behind the scene content.
            if (IsSmileImageInBackground == true && model.SmileImage != null)
                model.SmileImage.Location = model.ProjectVectorToViewDepth(model.SmileImage.Location, model.RetractedImageDepth - 1);

            if (model.MouthPart != null)
            {
                if (model.MouthPart is MouthPart mouthPart)
                    mouthPart.CastShadow = IsMouthShadowVisible == true;
            }

            // forceUpdateMouthShading records whether the effective shading state differs from the
            // jaw's current setting; for example, jaw false, setup true and the app setting true
            // gives enabled true and force true. The jaw setting is then overwritten, so a second
            // Apply with the same values no longer forces an update.
            bool isMouthShadingEnabled = IsMouthShadingEnabled == true && DentalData.Config.ApplicationSettings.SmileDesignApplyMouthShadingOnPreview,
                forceUpdateMouthShading = isMouthShadingEnabled != jaw.smileDesignSettings.IsMouthShadingEnabled;
            jaw.smileDesignSettings.IsMouthShadingEnabled = isMouthShadingEnabled;

            if (this.ViewMatrixType != null)
            {
                switch (this.ViewMatrixType.Value)
                {
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Default:
                        // Falls back to FrontView when the stored default view is zero or
                        // identity, as neither is treated as a usable view.
                        scene.ViewMatrix = !DefaultView.isZero && !DefaultView.isIdentity ? DefaultView : FrontView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Front:
                        // Front, Left and Right take their angles from application settings 1, 3
                        // and 4 respectively.
                        scene.SetDefaultViewByAngleValue(DentalData.Config.ApplicationSettings.DefaultViewAngle1, false, false, true, 0.0d);
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Left:
                        scene.SetDefaultViewByAngleValue(DentalData.Config.ApplicationSettings.DefaultViewAngle3, false, false, true, 0.0d);
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Right:
                        scene.SetDefaultViewByAngleValue(DentalData.Config.ApplicationSettings.DefaultViewAngle4, false, false, true, 0.0d);
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Top:
                        // Top and bottom views are built directly from axis triples instead of
                        // configured angles.
                        scene.SetDefaultViewByAxes(-Vec3.AxisX, Vec3.AxisY, Vec3.AxisZ, false);
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.Bottom:
                        scene.SetDefaultViewByAxes(Vec3.AxisX, -Vec3.AxisY, -Vec3.AxisZ, false);
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultLeft:
                        scene.ViewMatrix = DefaultLeftView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultRight:
                        scene.ViewMatrix = DefaultRightView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultTop:
                        scene.ViewMatrix = DefaultTopView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultFrontTop:
                        scene.ViewMatrix = DefaultFrontTopView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultBottom:
                        scene.ViewMatrix = DefaultBottomView;
                        break;
                    case DentalProcessorControls.SmileDesign.VisualSetups.ViewMatrixType.DefaultFrontBottom:
                        scene.ViewMatrix = DefaultFrontBottomView;
                        break;
                }
            }

            // The lock is written to the model first because the button checks below read the
            // model's value, not this setup's.
            if (IsOrientationLocked.HasValue)
                model.IsOrientationLocked = IsOrientationLocked.Value;
            // Button flags from the setup are applied only while orientation is unlocked.
            if (!model.IsOrientationLocked)
                if (AreCustomViewButtonsEnabled.HasValue)
                    model.MainWindow.AreCustomViewButtonsEnabled = AreCustomViewButtonsEnabled.Value;
            if (!model.IsOrientationLocked)
                if (AreDefaultViewButtonsEnabled.HasValue)
                    model.MainWindow.AreDefaultViewButtonsEnabled = AreDefaultViewButtonsEnabled.Value;
            // Without a usable default view, both button groups are disabled regardless of the
            // flags handled just above.
            if (DefaultView.isZero || DefaultView.isIdentity)
            {
                model.MainWindow.AreDefaultViewButtonsEnabled = false;
                model.MainWindow.AreCustomViewButtonsEnabled = false;
            }

            {
                // With no explicit draw mode, the provider's current mode is kept when shading
                // must be refreshed; otherwise mode 0 is used.
                SmileDesignDrawMode sDDrawMode = SDDrawMode ?? (forceUpdateMouthShading ? SmileDesignRenderEffectProvider.SmileDesignDrawMode : (SmileDesignDrawMode)0);
                RenderEffectDrawMode rEDrawMode = REDrawMode ?? (DentalHelperLib.RenderEffectDrawMode)1;

                //support a special case for the scene manager.
                //drawing modes then need to be merged from our RenderPriorityLists.
                if (scene != model.Scene)
                    SmileDesignRenderEffectProvider.SetSmileDesignDrawModeDecoupled(sDDrawMode, rEDrawMode, (DentalHelperLib.SmileDesignDrawMode)0, 0, scene, jaw, ForceUpdateOfValueSettingsRenderEffects ?? false);
                else
                {
                    // Main-scene path: a shading change with no explicit draw mode reapplies the
                    // current mode and refreshes jaw effect settings; otherwise an explicit
                    // REDrawMode sets both modes, and only the smile design mode is set when it is
                    // absent.
                    if (forceUpdateMouthShading && !SDDrawMode.HasValue)
                    {
                        //this is necessary for selecting a different jaw in the jaw selection window which we display when starting Smile Design
                        //We don't want this line for scenes other that the main model scene since it could mess up the order and from selecting
                        //different modes for it
                        //This call also has a negative effect through animation interpolation which is the reason for adding explicit
                        //parameters to prohibit animations of visibility, etc.
                        RenderEffectProvider.ReapplySmileDesignDrawMode();
                        RenderEffectProvider.UpdateSmileDesignEffectSettings(model.Jaw);
                    }
                    else if (REDrawMode.HasValue)
                        RenderEffectProvider.SetDrawModes(rEDrawMode, sDDrawMode);
                    else
                        RenderEffectProvider.SetSmileDesignDrawMode(sDDrawMode, true);
                }
            }

            // Unless the setup says otherwise, images drawn from the scene get a fully transparent
            // clear color.
            scene.DrawToImageEnforceClearColorAlphaToZero = DrawToImageEnforceClearColorAlphaToZero ?? true;

            // Must run before the zoom below, because it recomputes the static bounds that
            // ZoomToBox reads.
            ApplyPartSetups(scene);

            if (IsZoomToSceneEnabled == true)
            {
                // In perspective image viewer mode the camera mode is switched off around the zoom
                // and restored afterwards, so ZoomToBox runs in the normal camera mode.
                bool cameraModeAdjustRequired = scene.Camera.GetViewMode() == ViewerCamera.ViewMode.perspectiveImageViewer;
                if (cameraModeAdjustRequired)
                    model.FovSyncTool.SetPerspectiveImageViewerMode(false, true);
                scene.ZoomToBox(_tempSceneBounds);
                if (cameraModeAdjustRequired)
                    model.FovSyncTool.SetPerspectiveImageViewerMode(true, true);
            }

            // A null duration fails the "> 0" test, so it uses the 750 default just like zero.
            if (IsAnimationEnabled == true)
                scene.AnimateTo(AnimationDuration > 0 ? AnimationDuration.Value : _defaultAnimationDuration, true);

            // Applied last, after the zoom, so any temporary camera mode switch above cannot
            // override it.
            if (IsPerspectiveImageViewerModeEnabled != null)
                model.FovSyncTool.SetPerspectiveImageViewerMode(IsPerspectiveImageViewerModeEnabled.Value, true);
        }

        /// <summary>
        /// Reverts only what this instance's own values turned on; it does not consult Parent, so
        /// inherited values are not reverted here.
        /// </summary>
        public virtual void CleanUp(SmileDesignModel model, Scene scene)
        {
            if (model == null)
                return;

            if (IsPerspectiveImageViewerModeEnabled == true)
                model.FovSyncTool.SetPerspectiveImageViewerMode(false, true);

            if (IsMouthShadowVisible == true && model.MouthPart != null)
            {
                if (model.MouthPart is MouthPart mouthPart)
                    mouthPart.CastShadow = false;
            }

            // Re-enables a button group only if this setup explicitly disabled it and orientation
            // is unlocked.
            if (!model.IsOrientationLocked)
                if (AreCustomViewButtonsEnabled == false)
                    model.MainWindow.AreCustomViewButtonsEnabled = true;
            if (!model.IsOrientationLocked)
                if (AreDefaultViewButtonsEnabled == false)
                    model.MainWindow.AreDefaultViewButtonsEnabled = true;
        }

        /// <summary>
        /// The static view matrices forward to VisualSetupManager; Apply uses the Default ones for
        /// several view types.
        /// </summary>
        public static Matrix4 DefaultView => VisualSetupManager.DefaultView;
        public static Matrix4 FrontView => VisualSetupManager.FrontView;
        public static Matrix4 LeftView => VisualSetupManager.LeftView;
        public static Matrix4 RightView => VisualSetupManager.RightView;
        public static Matrix4 TopView => VisualSetupManager.TopView;
        public static Matrix4 BottomView => VisualSetupManager.BottomView;
        public static Matrix4 FrontTopView => VisualSetupManager.FrontTopView;
        public static Matrix4 FrontBottomView => VisualSetupManager.FrontBottomView;

        public static Matrix4 DefaultLeftView => VisualSetupManager.DefaultLeftView;
        public static Matrix4 DefaultRightView => VisualSetupManager.DefaultRightView;
        public static Matrix4 DefaultTopView => VisualSetupManager.DefaultTopView;
        public static Matrix4 DefaultFrontTopView => VisualSetupManager.DefaultFrontTopView;
        public static Matrix4 DefaultBottomView => VisualSetupManager.DefaultBottomView;
        public static Matrix4 DefaultFrontBottomView => VisualSetupManager.DefaultFrontBottomView;

        /// <summary>
        /// Static, so the last ApplyPartSetups call on any instance decides the bounds every
        /// instance reports and zooms to.
        /// </summary>
        private static OBox3 _tempSceneBounds = null;

        /// <summary>
        /// Collects every part setup that targets the part and combines them with Merge; returns
        /// null when the setup defines no part setups.
        /// </summary>
        private PartSetup? GetPartSetup(ToothPart part)
        {
            PartSetup[]? setups = _partSetups;
            if (setups == null)
                return null;

            var values = setups.Where(x => x.IsTarget(part));
            if (values == null)
                return null;

            return values.Merge();
        }

        /// <summary>
        /// Returns null when no part setup applies, so callers can tell "not specified" apart from
        /// an explicit hidden or visible.
        /// </summary>
        public bool? IsVisibileInSetup(ToothPart part)
        {
            PartSetup? setup = GetPartSetup(part);
            if (setup == null)
                return null;

            return setup.IsVisible;
        }

        /// <summary>
        /// Hides tooth parts with no matching part setup, applies the matching one to the rest, and
        /// builds the zoom bounds from the parts left visible.
        /// </summary>
        private void ApplyPartSetups(Scene scene)
        {
            var focusObjs = FocusObjects;

            List<ViewerObject> targetObjects = new List<ViewerObject>();

            ToothPart part; PartSetup ps;
            foreach (ViewerObject obj in scene.ViewerObjects)
            {
                // When no part setups are defined, every object is skipped and keeps its state,
                // and the bounds fall back to the unit box below.
                if ((part = obj as ToothPart) == null || _partSetups == null)
                    continue;

                if ((ps = GetPartSetup(part)) == null)
                {
                    // Tooth parts that no part setup targets are hidden outright.
                    obj.Visible = false;
                    continue;
                }

                ps.Apply(part);

                //to eliminate fps drops even from the smallest of invisible objects
                if (obj.Visible)
                {
                    // Visibility is checked after ps.Apply, so only parts the setup left visible,
                    // and that match FocusObjects if it is set, shape the bounds.
                    if (focusObjs == null || focusObjs.Any(x => x.IsTarget(part)))
                        targetObjects.Add(obj);
                }
            }

            _tempSceneBounds = new OBox3(targetObjects);
            // An empty result is replaced by the box from (0,0,0) to (1,1,1) so the zoom always
            // has a finite target.
            if (_tempSceneBounds.IsEmpty)
                _tempSceneBounds = new OBox3(new List<Vec3>() { new Vec3(0, 0, 0), new Vec3(1, 1, 1) });
            if (SceneBoxScale != null)
                _tempSceneBounds = _tempSceneBounds.GetScaled(SceneBoxScale.Value);
        }

        /// <summary>
        /// Exposes the static bounds from the most recent ApplyPartSetups call.
        /// </summary>
        public OBox3 TempSceneBounds => _tempSceneBounds;

        /// <summary>
        /// Builds a new setup from this one as child and the given parent; each scalar goes through
        /// DefaultMerge with the child's value first. Focus objects and part setups take whichever
        /// side is non-null, or child then parent concatenated when both exist. BasedOn and Parent
        /// come from the parent, which is what makes Apply climb one level per call.
        /// </summary>
        public VisualSetup Merge(VisualSetup parent)
        {
            VisualSetup child = this;
            if (parent == null)
                return child;
            if (child == null)
                return parent;

            VisualSetup merged = new VisualSetup()
            {
                AnimationDuration = DefaultMerge.Merge(child.AnimationDuration, parent.AnimationDuration),
                BasedOn = parent?.BasedOn,
                Parent = parent?.Parent,
                Name = DefaultMerge.Merge(child.Name, parent.Name),
                ViewMatrixType = DefaultMerge.Merge(child.ViewMatrixType, parent.ViewMatrixType),
                IsZoomToSceneEnabled = DefaultMerge.Merge(child.IsZoomToSceneEnabled, parent.IsZoomToSceneEnabled),
                IsSmileImageInBackground = DefaultMerge.Merge(child.IsSmileImageInBackground, parent.IsSmileImageInBackground),
                IsMouthShadowVisible = DefaultMerge.Merge(child.IsMouthShadowVisible, parent.IsMouthShadowVisible),
                IsMouthShadingEnabled = DefaultMerge.Merge(child.IsMouthShadingEnabled, parent.IsMouthShadingEnabled),
                IsPerspectiveImageViewerModeEnabled = DefaultMerge.Merge(child.IsPerspectiveImageViewerModeEnabled, parent.IsPerspectiveImageViewerModeEnabled),
                IsOrientationLocked = DefaultMerge.Merge(child.IsOrientationLocked, parent.IsOrientationLocked),
                IsAnimationEnabled = DefaultMerge.Merge(child.IsAnimationEnabled, parent.IsAnimationEnabled),
                SceneBoxScale = DefaultMerge.Merge(child.SceneBoxScale, parent.SceneBoxScale),
                SDDrawMode = DefaultMerge.Merge(child.SDDrawMode, parent.SDDrawMode),
                REDrawMode = DefaultMerge.Merge(child.REDrawMode, parent.REDrawMode),
                FocusObjects = child.FocusObjects == null || parent.FocusObjects == null ? child.FocusObjects ?? parent.FocusObjects : child.FocusObjects.Concat(parent.FocusObjects).ToArray(),
                PartSetups = child.PartSetups == null || parent.PartSetups == null ? child.PartSetups ?? parent.PartSetups : child.PartSetups.Concat(parent.PartSetups),
                AreCustomViewButtonsEnabled = DefaultMerge.Merge(child.AreCustomViewButtonsEnabled, parent.AreCustomViewButtonsEnabled),
                AreDefaultViewButtonsEnabled = DefaultMerge.Merge(child.AreDefaultViewButtonsEnabled, parent.AreDefaultViewButtonsEnabled),
                DrawToImageEnforceClearColorAlphaToZero = DefaultMerge.Merge(child.DrawToImageEnforceClearColorAlphaToZero, parent.DrawToImageEnforceClearColorAlphaToZero),
                ForceUpdateOfValueSettingsRenderEffects = DefaultMerge.Merge(child.ForceUpdateOfValueSettingsRenderEffects, parent.ForceUpdateOfValueSettingsRenderEffects),
            };
            return merged;
        }

        /// <summary>
        /// Copies every option and clones focus objects and part setups element by element; a
        /// directly set parent object is not copied, so the clone resolves Parent through BasedOn.
        /// </summary>
        public virtual VisualSetup Clone() => new VisualSetup()
        {
            AnimationDuration = AnimationDuration,
            BasedOn = BasedOn,
            FocusObjects = FocusObjects?.Select(x => x.Clone()).ToArray(),
            IsAnimationEnabled = IsAnimationEnabled,
            IsMouthShadowVisible = IsMouthShadowVisible,
            IsMouthShadingEnabled = IsMouthShadingEnabled,
            IsPerspectiveImageViewerModeEnabled = IsPerspectiveImageViewerModeEnabled,
            IsOrientationLocked = IsOrientationLocked,
            IsSmileImageInBackground = IsSmileImageInBackground,
            IsZoomToSceneEnabled = IsZoomToSceneEnabled,
            Name = Name,
            PartSetupsXmlAttribute = PartSetups?.Select(x => x.Clone()).ToArray(),
            SceneBoxScale = SceneBoxScale,
            ViewMatrixType = ViewMatrixType,
            SDDrawMode = SDDrawMode,
            REDrawMode = REDrawMode,
            ForceUpdateOfValueSettingsRenderEffects = ForceUpdateOfValueSettingsRenderEffects,
            AreCustomViewButtonsEnabled = AreCustomViewButtonsEnabled,
            AreDefaultViewButtonsEnabled = AreDefaultViewButtonsEnabled,
            DrawToImageEnforceClearColorAlphaToZero = DrawToImageEnforceClearColorAlphaToZero,
        };

        #region IDisposable

        public virtual void Dispose()
        {

        }

        #endregion
    }
}
