/*
 * Runs the interactive step where the user turns the view until the scan data of one jaw looks
 * right, then bakes that view into the jaw's orientation. PrepareControlAction switches to an
 * orthographic camera and hides parts that do not define jaws. It also hides the opposite jaw,
 * sets the back-side colour scaling of the working jaw to -1 and records the old values, and
 * computes a padded scene box and a pivot. SetCurrentViewAsAxis, reached from the set-view button
 * or from Accept, builds a rotation from the current view direction toward topDir and hands it to
 * the jaw's TiltProject. Accept finalizes and Reject undoes through the processor. Both then call
 * Dispose, which restores materials, flags and event subscriptions. topDir, m_pivot, m_sceneBox
 * and RenderMaterialBackup are shared between these paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalProcessors.Models.Interface;
using DentalBaseDotNet;
using DentalProcessors.Views;
using DentalHelperLib;
using DentalData;
using DentalConfig;
using Microsoft.Win32;





namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for TiltProjectProcessorControl.xaml
    /// </summary>
    public partial class TiltProjectProcessorControl : IProcessorControl
    {
        /// <summary>
        /// The setter casts with "as", so a processor that does not implement ITiltProjectProcessor
        /// leaves m_processor null, and the getter then returns null.
        /// </summary>
        public override IProcessor Processor
        {
            get { return m_processor as IProcessor; }
            set { m_processor = value as ITiltProjectProcessor; }
        }

        private ITiltProjectProcessor m_processor;
        /// <summary>
        /// Stopped in Accept, Reject and Dispose when it is not null.
        /// </summary>
        private DispatcherTimer m_TimerAxis = null;

        /// <summary>
        /// Pairs each working-jaw part, held through a weak reference, with its
        /// BackSideColorScaling from before this step. Dispose writes the values back and skips
        /// entries whose target is gone or disposed.
        /// </summary>
        private List<KeyValuePair< WeakReferenceT<DentalData.ToothPart>, double > > RenderMaterialBackup = null;

        public bool topDirIsOnUpperJaw = false;

        public override void PrepareControlAction()
        {
            DisableViewModeChangeByUser(true);
            GetScene().Camera.SetViewMode(ViewerCamera.ViewMode.Orthographic);
            TemporaryDisableDistanceToAntagonist(true);

            base.PrepareControlAction();
            m_processor.PrepareAction();

            DentalCADWindow wnd = DentalCADWindow as DentalCADWindow;
            if (wnd != null)
                wnd.ShowScanDataAdditionalImageViewerIfRequired();

            AcceptEnabled = false;
            bool onUpperJaw;
            // onUpperJaw tells which jaw the default axis belongs to. It decides which parts are
            // shown below and is stored on the processor.
            var defaultTopDir = GetJaw().GetDefaultScanDataOrientationAxis(out onUpperJaw);
            m_processor.TiltProjectDidStartOnUpperJaw = onUpperJaw;

            // topDir is the negated default axis; for example, a default axis of (0,0,1) gives
            // (0,0,-1). ResetView and SetCurrentViewAsAxis both pass it to SetViewAxes.
            topDir = -defaultTopDir;
            topDirIsOnUpperJaw = onUpperJaw;

            // Both flag sets are saved before the loop changes Visible and Opacity, so the Restore
            // calls in Accept, Reject and Dispose can undo those changes.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();
            ABox3 sceneBox = new ABox3();
            sceneBox.MakeEmpty();
            // The list is kept across repeated prepares, such as through
            // ReattachExistingProcessor. The Any check below adds one entry per part, so the value
            // recorded first is kept rather than the -1 written here.
            if (RenderMaterialBackup == null)
                RenderMaterialBackup = new List<KeyValuePair<WeakReferenceT<ToothPart>, double>>();
            

            // ApplicableTeeth must hold at least one tooth; only the jaw of the first one is
            // processed.
            foreach (var p in m_processor.ApplicableTeeth[0].Jaw.AllParts)
            {
                if (p.PartType == ToothPartType.PreparationGumMask
                    || p.PartType == ToothPartType.Plan)
                {
                    p.Visible = false;
                    continue;
                }
                // An empty, non-finite or disposed part only breaks into an attached debugger; its
                // box is still added to the scene box.
                if (p.BoundingBox.IsEmpty || p.BoundingBox.Extends.isNaN_Or_Infinity || p.IsDisposedViewerObject)
                    if (Debugger.IsAttached)
                        Debugger.Break();
                sceneBox.ExtendBy(p.BoundingBox);
                // Removing before adding keeps exactly one mouse handler per part when prepare
                // runs more than once.
                p.OnMouseDownObject -= p_OnMouseDownObject;
                p.OnMouseDownObject += p_OnMouseDownObject;

                // Parts of other types are hidden but still count toward the scene box and still
                // receive the mouse handler.
                if (!ToothPartTypeCollection.ScanTypesThatDefineJaws.Contains(p.PartType))
                {
                    p.Visible = false;
                    continue;
                }

                // A part with unknown IsUpper is treated as the working jaw. Only parts of the
                // opposite side are hidden and their opacity is capped at opacityAntagonists.
                if (onUpperJaw != (p.IsUpper ?? onUpperJaw))
                {
                    // Example: working on the upper jaw (onUpperJaw true) with p.IsUpper false
                    // gives true != false, so the part is hidden.
                    p.Visible = false;
                    // Math.Min only lowers opacity: 0.8 becomes 0.1, while 0.05 stays 0.05.
                    p.Opacity = Math.Min(p.Opacity, opacityAntagonists);
                }
                else
                {
                    var mat = p.RenderMaterial;
                    if (!RenderMaterialBackup.Any(kv => kv.Key.Target == p))
                        RenderMaterialBackup.Add(new KeyValuePair<WeakReferenceT<ToothPart>, double>(new WeakReferenceT<ToothPart>(p), mat.BackSideColorScaling));
                    // The material is read, changed and written back through the RenderMaterial
                    // property. The two handlers subscribed next re-apply -1 when texture or
                    // vertex-colour settings change later.
                    mat.BackSideColorScaling = -1;
                    p.RenderMaterial = mat;
                    p.OnTextureChannelConfigurationChanged += OnPartTextureChannelConfigurationChanged;
                    p.OnUseVertexColoringChanged += OnUseVertexColoringChanged;
                    p.Visible = true;
                    p.Opacity = 1.0;
                }

                if (p.PartType == ToothPartType.DentureScan)
                    this.TiltProjectHelp.Source = (System.Windows.Media.ImageSource)DentalConfig.ConfigBase.Icon["TiltProjectHelp.DentureScan"];

                // Scan parts get an identity matrix under this key if they have none.
                // SetCurrentViewAsAxis reads the first such matrix back as the transformation
                // applied so far.
                if (ToothPartTypeCollection.ScanData.Contains(p.PartType))
                    if (!p.GetMeshData_Matrix4("TransformationsSincePrepareTiltProject").HasValue)
                        p.SetMeshData_Matrix4("TransformationsSincePrepareTiltProject", Matrix4.Identity);
            }

            // The box is scaled by 1.2 to leave a margin when zooming. An empty box stays empty
            // and the pivot falls back to the origin, and ResetView then skips the zoom.
            m_sceneBox = sceneBox.IsEmpty ? sceneBox : sceneBox.GetScaled(1.2);
            m_pivot = sceneBox.IsEmpty ? Vec3.Zero : m_sceneBox.Center;

            ResetView();


            // as soon as the user manually rotates, show the reset button
            GetScene().OnViewerCameraChangedByUserInput += new OnViewerCameraChangedByUserInputEvent(TiltProjectProcessorControl_OnViewerCameraChangedByUserInput);

            // in automation, automatically trigger set current view
            if (    DentalData.Config.ApplicationSettings.AutoRun 
                ||  DentalData.Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView)
                AcceptEnabled = true;

            UpdateTransparencyAndVisibilityFlag();
        }

        void TiltProjectProcessorControl_OnViewerCameraChangedByUserInput(DentalBaseDotNet.Viewer viewer)
        {
            // Any manual camera move makes the reset button reappear; ResetView and
            // SetCurrentViewAsAxis clear it again.
            ResetButtonRequired = true;
        }

        public override string Title
        {
            get { return ConfigBase.Translation["DentalProcessors.TiltProjectProcessor.Title"]; }

        }

        public Vec3 topDir = new Vec3(0, 0, -1);
        private Vec3 m_pivot = new Vec3(0, 0, 0);

        public TiltProjectProcessorControl()
        {
            this.InitializeComponent();

            DataContext = this;
        }

        public bool TiltProjectNextTriggersSetCurrentView
        {
            get { return DentalData.Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView; }
        }




        private bool _ResetButtonRequired = false;
        public bool ResetButtonRequired
        {
            // The stored value only shows through when Next applies the current view; otherwise
            // the getter always returns false.
            get { return DentalData.Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView ? _ResetButtonRequired : false; }
            set 
            {
                _ResetButtonRequired = value;
                this.RaisePropertyChanged("ResetButtonRequired");
            }
        }

        public bool ResetButtonAsLinkButton
        {
            get { return DentalData.Config.ApplicationSettings.TiltProjectResetButtonAsLinkButton; }
        }

        public String HelpTextPartTwo
        {
            // Fills the help text with the label of the button that ends the step: "Next" inside a
            // wizard, "OK" otherwise.
            get
            {
                if (IsInsideWizard)
                {
                    return string.Format(DentalConfig.ConfigBase.Translation["TiltProjectHelpShortPartTwo"], DentalConfig.ConfigBase.Translation["Next"]);
                }
                else
                {
                    return string.Format(DentalConfig.ConfigBase.Translation["TiltProjectHelpShortPartTwo"], DentalConfig.ConfigBase.Translation["OK"]);
                }
            }
        }

        public static readonly double opacityAntagonists = 0.1;

        private void resetViewButton_Click(object sender, RoutedEventArgs e)
        {
            ResetView();
        }

        private void setViewButton_Click(object sender, RoutedEventArgs e)
        {
            

            // A successful set enables Accept. In a wizard with the matching setting it also ends
            // the step by setting Terminated.
            if (SetCurrentViewAsAxis())
            {
                AcceptEnabled = true;
                if (DentalData.Config.ApplicationSettings.TiltProjectSetCurrentViewTriggersNext && IsInsideWizard)
                    Terminated = true;
            }
        }

        /// <summary>
        /// Returns false only when the user picks the second entry (index 1, cancel) of the
        /// articulator warning. Any other answer, including the clear entry, goes on to apply the
        /// rotation.
        /// </summary>
        private bool SetCurrentViewAsAxis()
        {
            // if articulator analysis is present then warn. 
            if (GetJaw().ArticulatorResults != null && GetJaw().ArticulatorResults.Count > 0)
            {
                var btns = new List<MultiMessageBoxItemData>()
                {
                      new MultiMessageBoxItemData(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Clear"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Clear.Description"], (ImageSource)DentalConfig.ConfigBase.Icon["ActionButton.Clear.Icon"]),
                      new MultiMessageBoxItemData(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Cancel"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Cancel.Description"], (ImageSource)DentalConfig.ConfigBase.Icon["Cancel.Icon"])
                };

                if (MultiMessageBox.Show(ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Title"], ConfigBase.Translation["TiltProjectProcessor.ArticulatorResultsExist.Description"], btns) == 1)              // cancel
                    return false;
            }

            using (new HourGlassHolder())
            {
                // turn toward current view
                 Scene scene = GetScene();
                var view_dir = scene.ViewDirection;
                var view_up = scene.ViewAxisRight;
                var view_right = scene.ViewAxisUp;

                var parts = m_processor.ApplicableTeeth[0].Jaw.AllParts;
                // Takes the matrix of the first part that has the key, or identity if none has it.
                // Only one matrix is read, on the assumption that every scan part carries the same
                // one.
                Matrix4 prevTransformation = Matrix4.Identity;
                foreach (var ch in parts)
                {
                    if (ch.GetMeshData_Matrix4("TransformationsSincePrepareTiltProject").HasValue)
                    {
                        prevTransformation = ch.GetMeshData_Matrix4("TransformationsSincePrepareTiltProject").Value;
                        break;
                    }
                }

                // The view direction and pivot are mapped back through the inverse of the recorded
                // transformation. The rotation is therefore built in the frame the parts had at
                // prepare, with AxisY as the preferred axis.
                var m = Matrix4.RotationWithPreferredAxis(
                           prevTransformation.Inverse().MultDirMatrix(view_dir),
                           topDir,
                           Vec3.AxisY, prevTransformation.Inverse() * m_pivot);

                // Combining with the inverse makes the matrix given to TiltProject account for the
                // transformation already recorded, not just the new rotation.
                m = prevTransformation.Inverse() * m;
                GetJaw().TiltProject(m, "AdjustScanDataOrientation");

                // The pivot is moved with the jaw so the camera stays centred on the same region,
                // and the view axes are reset so topDir is again the reference direction.
                m_pivot = m * m_pivot;
                scene.SetViewAxes(m.MultDirMatrix(view_up),
                                   Vec3.Zero,
                                   topDir);
                scene.ViewPosition = m_pivot;
                // Zooming to the padded box is only needed when the camera is not orthographic.
                if (scene.Camera.GetViewMode() != ViewerCamera.ViewMode.Orthographic)
                    scene.ZoomToScene(m_sceneBox);
                ResetButtonRequired = false;
                scene.EnforceDrawNow();
            }
            return true;
        }

        /// <summary>
        /// Flips a part's occlusal axis when it is clicked with Alt, Ctrl and Shift all held and
        /// the user confirms with OK. Parts whose axis is NaN or infinite are ignored, and a flip
        /// enables Accept.
        /// </summary>
        void p_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull != null && argsMayBeNull.ViewerObject is ToothPart)
            {
                var part = argsMayBeNull.ViewerObject as ToothPart;
                if (!part.AxisOcclusal.isNaN_Or_Infinity)
                {
                    bool flipWithControlAndAltAndShift = true;
                    if (flipWithControlAndAltAndShift)
                    {
                        // The mask compare requires all three modifiers; other modifier bits do
                        // not affect the result.
                        if (  ((argsMayBeNull.ModifierKeys & (DentalBaseDotNet.KeyModifiers.Alt | DentalBaseDotNet.KeyModifiers.Control | DentalBaseDotNet.KeyModifiers.Shift))
                             == (DentalBaseDotNet.KeyModifiers.Alt | DentalBaseDotNet.KeyModifiers.Control | DentalBaseDotNet.KeyModifiers.Shift))
                            && (SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ReallyFlipAxisFor"] + " : " + part.Name,
                                    DentalConfig.ConfigBase.Translation[this.Title],
                                    System.Windows.MessageBoxButton.OKCancel) == MessageBoxResult.OK))
                        {
                            part.AxisOcclusal = -part.AxisOcclusal;
                            AcceptEnabled = true;
                        }
                    }
                }
            }
        }

        private void OnPartTextureChannelConfigurationChanged(ViewerObject objThatChanged, int textureChannelId, int textureDimensionIfKnown, bool validTextureAvailable, bool onOff)
        {
            // Acts only for 2D textures or vertex colouring that behaves like a 2D texture; other
            // changes keep the current back-side scaling.
            if (objThatChanged == null || (textureDimensionIfKnown != 2 && !objThatChanged.HasVertexColoringLike2DTexture))
                return;

            var mat = objThatChanged.RenderMaterial;
            mat.BackSideColorScaling = -1;
            objThatChanged.RenderMaterial = mat;
        }
        private void OnUseVertexColoringChanged(ViewerObject obj)
        {
            if (obj == null || !obj.HasVertexColoringLike2DTexture)
                return;

            var mat = obj.RenderMaterial;
            mat.BackSideColorScaling = -1;
            obj.RenderMaterial = mat;
        }

        /// <summary>
        /// Returns at once when the processor or scene is missing. Because the finally block sets
        /// Processor to null, a second Dispose, such as the one after Accept or Reject, does
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_processor == null || GetScene() == null)
                return;
            if (m_TimerAxis != null)
                m_TimerAxis.Stop();

            DentalCADWindow wnd = DentalCADWindow as DentalCADWindow;
            if (wnd != null)
                wnd.ShowScanDataAdditionalImageViewerIfRequired();

            try
            {
                if (RenderMaterialBackup != null)
                {
                    foreach (var it in RenderMaterialBackup)
                    {
                        var p = it.Key.Target;
                        if (p != null && !p.IsDisposedViewerObject)
                        {
                            var mat = p.RenderMaterial;
                            mat.BackSideColorScaling = it.Value;
                            p.RenderMaterial = mat;
                            p.OnTextureChannelConfigurationChanged -= OnPartTextureChannelConfigurationChanged;
                            p.OnUseVertexColoringChanged -= OnUseVertexColoringChanged;

                        }
                    }
                    RenderMaterialBackup = null;
                }

                // Removing a newly created delegate works because C# delegate equality compares
                // target and method.
                GetScene().OnViewerCameraChangedByUserInput -= new OnViewerCameraChangedByUserInputEvent(TiltProjectProcessorControl_OnViewerCameraChangedByUserInput);
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();
                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        /// <summary>
        /// Detaches the mouse handlers, lets the processor undo its action, then restores flags and
        /// disposes; it always returns true.
        /// </summary>
        public override bool Reject()
        {
            foreach (var p in m_processor.ApplicableTeeth[0].Jaw.AllParts)
                p.OnMouseDownObject -= p_OnMouseDownObject;

            using (new HourGlassHolder())
            {
                if (m_TimerAxis != null) m_TimerAxis.Stop();
                m_processor.UndoAction();
            }
            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            Dispose();

            return true;
        }

        public override bool Accept()
        {
            // When Next applies the view, cancelling the articulator prompt aborts Accept. The
            // processor is then not finalized and the control stays open.
            if (DentalData.Config.ApplicationSettings.TiltProjectNextTriggersSetCurrentView)
            {
                // trigger set current view and cancel if it was cancelled
                if (!SetCurrentViewAsAxis())
                    return false;
            }

            foreach (var p in m_processor.ApplicableTeeth[0].Jaw.AllParts)
                p.OnMouseDownObject -= p_OnMouseDownObject;

            using (new HourGlassHolder())
            {
                if (m_TimerAxis != null) m_TimerAxis.Stop();
                m_processor.FinalizeAction();
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            Dispose();

            return true;
        }

        /// <summary>
        /// Sets the view to X as the right axis with topDir. It skips the pivot when it is NaN or
        /// infinite and skips the zoom when the box is empty.
        /// </summary>
        void ResetView()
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
        ABox3 m_sceneBox;

        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Collects the stereolithography-model parts of all applicable teeth; a part shared by
        /// several teeth appears only once.
        /// </summary>
        public List<ToothPart> Antagonists
        {
            get
            {
                List<ToothPart> antagonists = new List<ToothPart>();
                foreach (var t in m_processor.ApplicableTeeth)
                {
                    foreach (var iter in t.GetPartsOfTypes(ToothPartType.StereolithographyModel))
                    {
                        if (antagonists.Contains(iter) == false)
                        {
                            antagonists.Add(iter);
                        }
                    }
                }
                return antagonists;
            }
        }




        /// <summary>
        /// The two processor values are read before PrepareControlAction, which calls the
        /// processor's PrepareAction. They are written back afterwards so they keep the values they
        /// had before reattaching.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            m_processor = processor as ITiltProjectProcessor;
            var ptm = m_processor.JawTiltProjectMatrixBeforeProcessorStart;
            var ptr = m_processor.TiltProjectRequiredBeforeStart;
            PrepareControlAction();
            m_processor.JawTiltProjectMatrixBeforeProcessorStart = ptm;
            m_processor.TiltProjectRequiredBeforeStart = ptr;
        }
    }
}
