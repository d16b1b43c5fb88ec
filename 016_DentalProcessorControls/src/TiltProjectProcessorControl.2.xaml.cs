/*
 * Lets the user reorient a jaw's scan data by turning the 3D view until the jaw's top axis faces
 * the viewer, then applying that view as the new orientation. PrepareControlAction sets the scene
 * up: it shows only the working jaw, records original back-side color scaling, gives scan data an
 * identity transform record and sets the pivot to the scene's center. SetCurrentViewAsAxis turns
 * the current camera direction into a jaw rotation through the stored per-part matrix, and Accept
 * or Reject then finalizes or undoes the processor action. Dispose restores materials, event hooks
 * and visibility state captured during preparation.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System.Collections.Generic;
using System.Windows.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using Media3D = System.Windows.Media.Media3D;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for TiltProjectProcessorControl.xaml
    /// </summary>
    public partial class TiltProjectProcessorControl : IProcessorControl
    {
        //--------------------------------------------------------------------------
        #region // constructor / destructor
        public TiltProjectProcessorControl()
        {
            InitializeComponent();
            // Binds XAML to this instance, so ResetButtonRequired,
            // TiltProjectNextTriggersSetCurrentView and ResetButtonAsLinkButton are read straight
            // from the control.
            this.DataContext = this;
        }

        /// <summary>
        /// Raised by the scene only for camera moves made by user input, once PrepareControlAction
        /// has subscribed; it marks the view as changed so a reset option can be offered.
        /// </summary>
        private void TiltProjectProcessorControl_OnViewerCameraChangedByUserInput(Viewer viewer)
        {
            ResetButtonRequired = true;
        }


        public bool TiltProjectNextTriggersSetCurrentView
        {
            get
            {
                return Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView;
            }
        }

        public bool ResetButtonRequired
        {
            get
            {
                // With the setting off the getter always reports false, whatever the backing field
                // holds; the setter still stores the value and raises the change notification.
                if (Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView == false)
                    return false;

                return _ResetButtonRequired;
            }
            set
            {
                _ResetButtonRequired = value;
                RaisePropertyChanged(nameof(ResetButtonRequired));
            }
        }
        private bool _ResetButtonRequired;

        public bool ResetButtonAsLinkButton
        {
            get
            {
                return Config.ApplicationSettings.TiltProjectResetButtonAsLinkButton;
            }
        }

        private void resetViewButton_Click(object sender, RoutedEventArgs e)
        {
            ResetView();
        }
        private void setViewButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a successful reorientation enables Accept; a cancel in the articulator prompt
            // leaves everything as it was.
            if (SetCurrentViewAsAxis())
            {
                AcceptEnabled = true;
                if (Config.ApplicationSettings.TiltProjectSetCurrentViewTriggersNext)
                {
                    if (IsInsideWizard)
                    {
                        // With both settings on, setting the view also ends the step, but only
                        // when running inside a wizard.
                        this.Terminated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the user cancels the articulator prompt, and true after the jaw
        /// has been rotated and the camera realigned.
        /// </summary>
        private bool SetCurrentViewAsAxis()
        {
            if (GetJaw().ArticulatorResults != null && GetJaw().ArticulatorResults.Count > 0)
            {
                List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();
                items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Clear"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Clear.Description"], (System.Windows.Media.ImageSource)ConfigBase.Icon["ActionButton.Clear.Icon"]));
                items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Cancel"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Cancel.Description"], (System.Windows.Media.ImageSource)ConfigBase.Icon["Cancel.Icon"]));
                var res = MultiMessageBox.Show(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Title"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Description"], items);
                // Index 1 is the second item added, the Cancel entry; any other result goes on and
                // applies the rotation.
                if (res == 1)
                    return false;
            }

            using (new HourGlassHolder())
            {
                Scene scene = GetScene();

                Vec3 viewDir = scene.ViewDirection;
                Vec3 viewRight = scene.ViewAxisRight;
                Vec3 viewUp = scene.ViewAxisUp;

                // Find the jaw's current transformation. Its parts should all have the same transformation
                List<ToothPart> parts = Processor.ApplicableTeeth[0].Jaw.AllParts;
                Matrix4 jawTransposedRotationMatrix = Matrix4.Identity;
                foreach (ToothPart p in parts)
                {
                    // The first part carrying the matrix wins, since all parts are expected to
                    // share it; if none has one, the identity from above is used.
                    Matrix4? newMat4 = p.GetMeshData_Matrix4("TransformationsSincePrepareTiltProject");
                    if (newMat4.HasValue) {
                        jawTransposedRotationMatrix = newMat4.Value;
                        break;
                    }
                }

                // find a rotation, such that the top axis of the jaw points into the current viewDirection
                Matrix4 rotateJaw = Matrix4.RotationWithPreferredAxis(jawTransposedRotationMatrix.Inverse().MultDirMatrix(viewDir), topDir, Vec3.AxisY, jawTransposedRotationMatrix.Inverse() * m_pivot);

                // translate it into the coordinate system as used by the processors etc.
                rotateJaw = jawTransposedRotationMatrix.Inverse() * rotateJaw;

                // The combined matrix is handed to the jaw together with a fixed name for the
                // operation.
                GetJaw().TiltProject(rotateJaw, "AdjustScanDataOrientation");

                // The pivot is moved with the data, so ResetView and later rotations keep
                // centering on the same physical point of the jaw.
                m_pivot = rotateJaw * m_pivot;
                // The camera's right axis is turned along with the jaw and topDir becomes the up
                // axis, so the view shows the jaw in its new default orientation.
                scene.SetViewAxes(rotateJaw.MultDirMatrix(viewRight), Vec3.Zero, topDir);
                scene.ViewPosition = m_pivot;

                // The camera now matches the applied orientation, so no reset is offered until the
                // user moves the view again.
                ResetButtonRequired = false;
                scene.EnforceDrawNow();
                return true;
            }
        }

        #endregion
        //--------------------------------------------------------------------------
        #region // properties
        private TiltProjectProcessor m_processor;
        /// <summary>
        /// Stopped in Dispose, Reject and Accept when it is not null.
        /// </summary>
        private DispatcherTimer m_TimerAxis;

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                // The cast throws an InvalidCastException for any processor that is not a
                // TiltProjectProcessor.
                m_processor = (TiltProjectProcessor)value;
            }
        }

        #endregion
        //--------------------------------------------------------------------------
        #region // Processor based event handlers

        void p_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Handles mouse-down events subscribed in PrepareControlAction; args may be null or
            // refer to objects that are not tooth parts, and both cases are ignored.
            if (argsMayBeNull != null && argsMayBeNull.ViewerObject is ToothPart)
            {
                ToothPart toothPart = (argsMayBeNull.ViewerObject as ToothPart);

                // Flipping needs a finite occlusal axis and Ctrl, Shift and Alt all held at once,
                // which keeps an ordinary click from reversing the axis.
                if (toothPart.AxisOcclusal.isNaN_Or_Infinity == false &&
                    (argsMayBeNull.ModifierKeys & System.Windows.Forms.Keys.Control) != 0 &&
                    (argsMayBeNull.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0 &&
                    (argsMayBeNull.ModifierKeys & System.Windows.Forms.Keys.Alt) != 0)
                {
                    var messageBoxResult = SolverenMessageBox.Show(ConfigBase.Translation["ReallyFlipAxisFor"] +
                        " : " + toothPart.Name, ConfigBase.Translation[Title], System.Windows.MessageBoxButton.OKCancel);

                    if (messageBoxResult == System.Windows.MessageBoxResult.OK)
                    {
                        // Negating reverses the axis direction, for example (0,0,1) becomes
                        // (0,0,-1); the change counts as an edit, so Accept is enabled.
                        toothPart.AxisOcclusal = -toothPart.AxisOcclusal;
                        AcceptEnabled = true;
                    }
                }

            }
        }

        /// <summary>
        /// Subscribed only on working-jaw parts; whenever their 2D texture configuration changes,
        /// it sets the back-side color scaling to -1 again, the same value PrepareControlAction
        /// gives those parts.
        /// </summary>
        private void OnPartTextureChannelConfigurationChanged(ViewerObject objThatChanged, int textureChannelId, int textureDimensionIfKnown, bool validTextureAvailable, bool onOff)
        {
            if (objThatChanged == null || (textureDimensionIfKnown != 2 && !objThatChanged.HasVertexColoringLike2DTexture))
                return; // call only relevant for 2D textures!

            RenderMaterial mat = objThatChanged.RenderMaterial;
            // RenderMaterial is read, edited and assigned back as a whole, so the change only
            // takes effect through the final assignment.
            mat.BackSideColorScaling = -1.0;
            objThatChanged.RenderMaterial = mat;
        }

        /// <summary>
        /// Does the same for a vertex coloring change, but only when the part's vertex coloring
        /// acts like a 2D texture.
        /// </summary>
        private void OnUseVertexColoringChanged(ViewerObject obj)
        {
            if (obj == null || !obj.HasVertexColoringLike2DTexture)
                return; // call only relevant for 2D textures!

            RenderMaterial mat = obj.RenderMaterial;
            mat.BackSideColorScaling = -1.0;
            obj.RenderMaterial = mat;
        }

        #endregion
        //--------------------------------------------------------------------------
        #region // IProcessorControl implementation

        public override string Title
        {
            get
            {
                return ConfigBase.Translation["DentalProcessors.TiltProjectProcessor.Title"];
            }
        }

        /// <summary>
        /// Up direction used by ResetView and SetCurrentViewAsAxis; PrepareControlAction replaces
        /// it with the negated default orientation axis of the jaw.
        /// </summary>
        public Vec3 topDir = new Vec3(0, 0, -1);
        public bool topDirIsOnUpperJaw = false;

        private Vec3 m_pivot = new Vec3(0, 0, 0);
        private ABox3 m_sceneBox = new ABox3();

        /// <summary>
        /// Upper bound on opacity for parts of the opposite jaw, applied with Math.Min: a part at
        /// 0.5 drops to 0.1, while a part at 0.05 keeps 0.05.
        /// </summary>
        public static readonly double opacityAntagonists = 0.1;
        /// <summary>
        /// One entry per working-jaw part with its original back-side color scaling; weak
        /// references keep the backup from holding parts alive, and Dispose restores and clears it.
        /// </summary>
        List<KeyValuePair<WeakReferenceT<ToothPart>, double>> RenderMaterialBackup = null;

        public override void PrepareControlAction()
        {
            TemporaryDisableDistanceToAntagonist(true);

            base.PrepareControlAction();
            m_processor.PrepareAction();
            {
                var dentalCADWindow = DentalCADWindow as DentalCADWindow;
                dentalCADWindow?.ShowScanDataAdditionalImageViewerIfRequired();
            }
            AcceptEnabled = false;

            // The returned axis is negated, so a default axis of (0,0,1) gives a topDir of
            // (0,0,-1); the out flag decides which jaw side is treated as working below.
            Vec3 topDirTmp = GetJaw().GetDefaultScanDataOrientationAxis(out bool isOnUpperJaw);
            topDir = -topDirTmp;
            topDirIsOnUpperJaw = isOnUpperJaw;

            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();

            ABox3 sceneAngularBox = new ABox3();
            sceneAngularBox.MakeEmpty();

            // The list is kept across repeated preparation, such as a reattach, and entries are
            // only added for parts not yet listed, so the first recorded value is the one
            // restored.
            if (RenderMaterialBackup == null)
                RenderMaterialBackup = new List<KeyValuePair<WeakReferenceT<ToothPart>, double>>();

            foreach ( ToothPart part in Processor.ApplicableTeeth[ 0 ].Jaw.AllParts)
            {
                // Opposing full-arch parts are hidden before anything else, so they neither widen
                // the pivot box nor get a mouse handler.
                if (part.PartType == ToothPartType.FullArchGingivaOpposing || part.PartType == ToothPartType.FullArchScanDataOpposing)
                {
                    part.Visible = false;
                    continue;
                }

                {
                    ABox3 box1 = part.BoundingBox;
                    if (box1.IsEmpty || part.BoundingBox.Extends.isNaN_Or_Infinity || part.IsDisposedViewerObject)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }
                    // the pivot should be chosen as the scene center (here: scan data and design overlays) // Bug 3126
                    sceneAngularBox.ExtendBy(part.BoundingBox);
                }
                // Removing before adding keeps at most one subscription per part when preparation
                // runs more than once.
                part.OnMouseDownObject -= p_OnMouseDownObject;
                part.OnMouseDownObject += p_OnMouseDownObject;

                // Parts whose type does not define a jaw are hidden, although they have already
                // widened the box and received the mouse handler.
                if (ToothPartTypeCollection.ScanTypesThatDefineJaws.Contains(part.PartType) == false)
                {
                    part.Visible = false;
                    continue;
                }

                // With IsUpper null the fallback isOnUpperJaw always equals isOnUpperJaw, so parts
                // of unknown side are treated as the working jaw. Only parts of the opposite side
                // are hidden and dimmed.
                if (isOnUpperJaw != (part.IsUpper ?? isOnUpperJaw)) // set all other jaws to a transparent state
                {
                    part.Visible = false;
                    part.Opacity = Math.Min(part.Opacity, opacityAntagonists);
                }
                else // set jaw to "working", onto which the user may double click to swap the jaw axis
                {
                    RenderMaterial mat = part.RenderMaterial;

                    // remember the setting for the backface color scaling
                    if (!RenderMaterialBackup.Any(kvp => kvp.Key.Target == part))
                        RenderMaterialBackup.Add(new KeyValuePair<WeakReferenceT<ToothPart>, double>(new WeakReferenceT<ToothPart>( part), mat.BackSideColorScaling));

                    mat.BackSideColorScaling = -1;

                    part.RenderMaterial = mat;

                    part.OnTextureChannelConfigurationChanged += new OnTextureChannelConfigurationChangedEventHandler(OnPartTextureChannelConfigurationChanged);
                    part.OnUseVertexColoringChanged += new OnUseVertexColoringChangedEvent(OnUseVertexColoringChanged);
                    part.Visible = true;
                    part.Opacity = 1.0;
                }

                // Scan data parts without a recorded transform start from identity, so
                // SetCurrentViewAsAxis always has a base matrix; an existing record is left as is.
                if (ToothPartTypeCollection.ScanData.Contains(part.PartType))
                {
                    // prepare scan data transformation matrix!
                    if (part.GetMeshData_Matrix4("TransformationsSincePrepareTiltProject").HasValue == false)
                        part.SetMeshData_Matrix4("TransformationsSincePrepareTiltProject", Matrix4.Identity);
                }

            }





            m_pivot = sceneAngularBox.Center;       // the pivot is chosen as the scene center
            // The zoom box is the part bounds after GetScaled(1.2), and ResetView zooms to it.
            m_sceneBox = sceneAngularBox.GetScaled(1.2);

            ResetView();

            // Lets user camera moves mark the view as changed through ResetButtonRequired.
            GetScene().OnViewerCameraChangedByUserInput += new OnViewerCameraChangedByUserInputEvent(TiltProjectProcessorControl_OnViewerCameraChangedByUserInput);

            // Accept starts enabled when running automatically, or when Accept itself applies the
            // current view.
            if (Config.ApplicationSettings.AutoRun || Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView)
                AcceptEnabled = true;


            UpdateTransparencyAndVisibilityFlag();

        }

        protected override void Dispose(bool disposing)
        {
            Scene scene = GetScene();
            // Processor is set to null in the finally block below, so a second call returns here
            // without restoring anything twice.
            if (Processor == null || scene == null)
                return; // already disposed

            if (m_TimerAxis != null)
                m_TimerAxis.Stop();

            {
                var dentalCADWindow = DentalCADWindow as DentalCADWindow;
                dentalCADWindow?.ShowScanDataAdditionalImageViewerIfRequired();
            }

            try
            {
                if (RenderMaterialBackup != null)
                {
                    foreach (var kvp in RenderMaterialBackup)
                    {
                        // Parts already collected or disposed are skipped; their recorded value is
                        // dropped when the list is cleared.
                        ToothPart tp = kvp.Key.Target;
                        if (tp != null && !tp.IsDisposedViewerObject) {
                            RenderMaterial mat = tp.RenderMaterial;
                            mat.BackSideColorScaling = kvp.Value;
                            tp.RenderMaterial = mat;

                            tp.OnTextureChannelConfigurationChanged -= OnPartTextureChannelConfigurationChanged;
                            tp.OnUseVertexColoringChanged -= OnUseVertexColoringChanged;
                        }
                    }
                    RenderMaterialBackup = null;
                }
                // Removing with a new delegate instance works because delegates compare equal when
                // their target and method match.
                scene.OnViewerCameraChangedByUserInput -= new OnViewerCameraChangedByUserInputEvent(TiltProjectProcessorControl_OnViewerCameraChangedByUserInput);

                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();


                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        public override bool Reject()
        {

            // Mouse handlers are detached before the processor undoes its action, so clicks cannot
            // flip axes while rolling back.
            foreach (ToothPart part in Processor.ApplicableTeeth[0].Jaw.AllParts)
            {
                part.OnMouseDownObject -= p_OnMouseDownObject;
            }

            using (new HourGlassHolder())
            {
                if (m_TimerAxis != null)
                    m_TimerAxis.Stop();

                m_processor.UndoAction();
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();

            base.Dispose();
            return true;
        }

        public override bool Accept()
        {
            if (Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView)
            {
                // When Accept applies the current view, a cancel in the articulator prompt also
                // aborts the Accept and keeps the control open.
                if (!SetCurrentViewAsAxis())
                    return false;
            }
            foreach (ToothPart part in Processor.ApplicableTeeth[0].Jaw.AllParts)
            {
                part.OnMouseDownObject -= p_OnMouseDownObject;
            }

            using (new HourGlassHolder())
            {
                if (m_TimerAxis != null)
                    m_TimerAxis.Stop();

                // Runs the processor's finalize step after all mouse handlers are detached and
                // under the wait cursor.
                m_processor.FinalizeAction();
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();

            base.Dispose();

            return true;
        }

        /// <summary>
        /// Puts the camera back to a fixed right axis of (1,0,0) with topDir as up; the pivot and
        /// zoom are only applied when they hold usable values, such as before preparation has
        /// computed them.
        /// </summary>
        private void ResetView()
        {
            var scene = GetScene();

            scene.SetViewAxes(new Vec3(1, 0, 0), Vec3.Zero, topDir);
            if (!m_pivot.isNaN_Or_Infinity)
                scene.ViewPosition = m_pivot;
            if (!m_sceneBox.IsEmpty)
                scene.ZoomToScene(m_sceneBox);
            scene.EnforceDrawNow();
            ResetButtonRequired = false;
        }


        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        //--------------------------------------------------------------------------

        public List<ToothPart> Antagonists
        {
            get
            {
                // Collects antagonist parts of all applicable teeth, each listed once, in the
                // order first found.
                List<ToothPart> antagonists = new List<ToothPart>();
                foreach (Tooth tth in m_processor.ApplicableTeeth)
                {
                    foreach (ToothPart part in tth.GetPartsOfTypes(ToothPartType.Antagonist))
                    {
                        if (!antagonists.Contains(part))
                            antagonists.Add(part);
                    }
                }
                return antagonists;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            m_processor = (TiltProjectProcessor)processor;

            // Both values are saved before PrepareControlAction and written back afterwards, so
            // the state the processor held before this control reattached survives whatever
            // PrepareAction and preparation do to them.
            var jawTiltProjectMatrixBeforeProcessorStart = m_processor._jawTiltProjectMatrixBeforeProcessorStart;
            var tiltProjectRequiredBeforeStart = m_processor.TiltProjectRequiredBeforeStart;
            PrepareControlAction();
            m_processor._jawTiltProjectMatrixBeforeProcessorStart = jawTiltProjectMatrixBeforeProcessorStart;
            m_processor.TiltProjectRequiredBeforeStart = tiltProjectRequiredBeforeStart;
        }

        #endregion
        //--------------------------------------------------------------------------

    }
}
