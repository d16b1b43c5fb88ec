/*
 * A WPF control that lets the user paint marks on the dual-scan mesh held by an
 * ExtractSurgicalGuideBottomProcessor, which keeps the marking data and the undo history.
 * PrepareControlAction orients and zooms the view from the jaw axes and builds a
 * Registration3DToolBrush with most of its controls hidden. It then passes the brush's texture id
 * to the processor and hooks mouse-up and button events that save steps. Accept finalizes the
 * processor only when the base accepts, while Reject just shuts down. Shutdown unhooks those
 * handlers and disposes the brush, and ReattachExistingProcessor resets the mesh's usage count
 * before rerunning the preparation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using Color = System.Drawing.Color;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Point = System.Drawing.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalProcessorControls
{
    /// <summary>
    ///   Interaction logic for ExtractSurgicalGuideBottomProcessorControl.xaml
    /// </summary>
    public partial class ExtractSurgicalGuideBottomProcessorControl : ImplantPlanningProcessorControlBase
    {
        #region Members

        /// <summary>
        /// Created anew by each PrepareControlAction and set back to null by
        /// ShutDownImplantProcessorControl.
        /// </summary>
        private Registration3DToolBrush _registration3DToolBrush;
        /// <summary>
        /// Assigned through the Processor setter or ReattachExistingProcessor; the explicit cast
        /// throws InvalidCastException for any other processor type.
        /// </summary>
        private ExtractSurgicalGuideBottomProcessor m_processor;

        /// <summary>
        /// Each get builds a fresh collection holding only the dual-scan mesh part type.
        /// </summary>
        public override ToothPartTypeCollection DefaultVisibleToothParts
        {
            get 
            {
                ToothPartTypeCollection visible = new ToothPartTypeCollection();
                visible.Add(ToothPartType.ExtractSurgicalGuideBottomDualScanMesh);
                return visible;
            }
        }

        /// <summary>
        /// Computed as All minus the visible set, so every part type except the dual-scan mesh is
        /// hidden by default.
        /// </summary>
        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get 
            {
                ToothPartTypeCollection invisible = new ToothPartTypeCollection();
                invisible.AddRange(ToothPartTypeCollection.All.Minus(DefaultVisibleToothParts));
                return invisible;
            }
        }

        public override List<Type> DefaultInvisibleViewerObjects
        {
            get {return new List<Type>{typeof(DicomScan), typeof(SplineCurveDrawingInterface)};}
        }

        #endregion

        /// <summary>
        /// Saving the scene is allowed only while no processor is attached.
        /// </summary>
        public override bool AllowSaveSceneInCurrentState {get { return Processor == null; }}

        public ExtractSurgicalGuideBottomProcessorControl()
        {
            InitializeComponent();
            DataContext = this;
            VisualTreeConfigurator.Walk(this);
        }


        #region IProcessorControl

        public override IProcessor Processor
        {
            get {return m_processor;}
            set {m_processor = (ExtractSurgicalGuideBottomProcessor)value;}
        }

        protected override void Dispose(bool disposing)
        {
            // Without a processor or a scene this returns early, so base disposal and the clearing
            // of m_processor are both skipped.
            if (Processor == null || GetScene() == null)
                return;

            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                // The finally block clears the processor reference even if base disposal throws.
                this.m_processor = null;
            }
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // Set view orientation
            Vec3 up = ImplantPlanningHelper.ImplantPlanningOnUpperJaw(GetJaw()) ? -GetJaw().ImplantPlanningData.JawAxisTop : 
                                                                                   GetJaw().ImplantPlanningData.JawAxisTop;
            // The up vector is the jaw's top axis, negated when planning on the upper jaw; the
            // left axis is also negated for the view.
            GetScene().SetViewAxes(-GetJaw().ImplantPlanningData.JawAxisLeft, GetJaw().ImplantPlanningData.JawAxisFront, up);

            // Center the scan which contains the bottom
            GetScene().SetRotationCenter(m_processor.GetDualScanMesh().BoundingBoxO.Center, true);
            // Zooms to the mesh bounding box after GetScaled(2.0) rather than to the tight box.
            GetScene().ZoomToBox(m_processor.GetDualScanMesh().BoundingBoxO.GetScaled(2.0));

            // Setup the type 'Registration3DToolBrush'
            this._registration3DToolBrush = new Registration3DToolBrush(GetScene(), new List<ToothPart> {m_processor.GetDualScanMesh()}, 
                                                                        ExtractSurgicalGuideBottomProcessor.MarkFeatureLabel, RegistrationMarkerGetColorDelegate,
                                                                        new ToothPartTypeCollection {ToothPartType.ExtractSurgicalGuideBottomDualScanMesh}, 1.0, false);

            // Hides automatic marking, mesh and mesh-type selection, delete, invert and
            // inverse-brush controls, leaving manual brushing and the mark-all button.
            _registration3DToolBrush.buttonMarkAutomatic.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.sliderAutomaticMarkingDistance.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.panelMeshSelection.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.panelMeshTypeSelection.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.buttonDeleteMarks.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.buttonInvertMarks.Visibility = Visibility.Collapsed;
            _registration3DToolBrush.checkBoxInverseBrush.Visibility = Visibility.Collapsed;

            // The mark-all button is relabelled with the delete-all-markings text, and its click
            // also saves an undo step through ClearAllClick.
            _registration3DToolBrush.buttonMarkAll.Content = ConfigBase.Translation["ExtractSurgicalGuideBottomProcessorControl.MarkerTool.DeleteAllMarkings"];
            _registration3DToolBrush.BrushSlider.Description = ConfigBase.Translation["ExtractSurgicalGuideBottomProcessorControl.MarkerTool.BrushSizeLabel"];
            _registration3DToolBrush.BrushSlider.ToolTip = ConfigBase.Translation["ExtractSurgicalGuideBottomProcessorControl.MarkerTool.BrushToolTip"];
            _registration3DToolBrush.BrushSlider.ButtonsVisible = false;
            // Brush size 5, no curvature-independent radius, and mark mode.
            _registration3DToolBrush.BrushSizeSlider.Value = 5;
            _registration3DToolBrush.BrushRadiusIgnoringCurvature = 0;
            _registration3DToolBrush.BrushType = FreeformBrushType.Mark;
            _registration3DToolBrush.SetInitialSelectionForAllParts(true);

            // Needs the brush's TextureID, so it must come after the brush is built.
            m_processor.SetupRegistrationObjectForNextMarkingSession(_registration3DToolBrush.TextureID);
            BrushTool.Content = _registration3DToolBrush;

            // Both subscriptions are removed again in ShutDownImplantProcessorControl.
            m_processor.GetDualScanMesh().OnMouseUpObject += MouseUpAction;
            _registration3DToolBrush.buttonMarkAll.Click += ClearAllClick;
            _registration3DToolBrush.BrushRemoveModeByDefault = true;

            ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
        }

        /// <summary>
        /// A null processor is ignored and nothing is prepared.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            if (processor == null)
                return;

            m_processor = (ExtractSurgicalGuideBottomProcessor)processor;
            // Resets this processor type's usage count on the mesh to 0 before the control is
            // prepared again.
            m_processor.GetDualScanMesh().SetProcessorsUsedCount(m_processor.GetType(), 0);
            PrepareControlAction();
        }

        /// <summary>
        /// Only when the base accepts does this store labeling and deformation weights, finalize
        /// and shut down; otherwise it returns false and the control stays open.
        /// </summary>
        public override bool Accept()
        {
            if (base.Accept())
            {
                m_processor.UpdateFeatureLabelingAndStoreDeformationWeightsOfRegistrationObject();
                m_processor.FinalizeAction();
                ShutDownImplantProcessorControl();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reject shuts down without finalizing and always returns true.
        /// </summary>
        public override bool Reject()
        {
            ShutDownImplantProcessorControl();
            return true;
        }

        #endregion

        protected override void ShutDownImplantProcessorControl()
        {
            base.ShutDownImplantProcessorControl();

            // Guarded because shutdown can run when no processor is attached.
            if (m_processor != null)
                m_processor.GetDualScanMesh().OnMouseUpObject -= MouseUpAction;

            // The brush is unhooked, disposed and nulled, so a second shutdown skips this block.
            if (_registration3DToolBrush != null)
            {
                _registration3DToolBrush.buttonMarkAll.Click -= ClearAllClick;
                _registration3DToolBrush.Dispose();
                _registration3DToolBrush = null;
            }
        }

        /// <summary>
        /// A null mesh leaves all three colors null; otherwise the minimum color is yellow, the
        /// maximum is the mesh's diffuse color, and the extra color stays null.
        /// </summary>
        private void RegistrationMarkerGetColorDelegate(ViewerObject mesh, out Color? colMin, out Color? colMax, out Color? colExtra)
        {
            colMin = null;
            colMax = null;
            colExtra = null;

            if (mesh != null)
            {
                colMin = Color.Yellow;
                colMax = mesh.ColorDiffuse;
            }
        }

        /// <summary>
        /// Undo and redo walk the processor's step history, which SaveStep fills.
        /// </summary>
        private void buttonUndo_Click(object sender, RoutedEventArgs e)
        {
            m_processor.UndoStep();
        }

        private void buttonRedo_Click(object sender, RoutedEventArgs e)
        {
            m_processor.RedoStep();
        }

        /// <summary>
        /// Only left-button releases save a step; null arguments or other buttons are ignored.
        /// </summary>
        private void MouseUpAction(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null || argsMayBeNull.Button != MouseButtons.Left)
                return;

            m_processor.SaveStep();
        }

        /// <summary>
        /// Clicking the relabelled delete-all button also saves an undo step.
        /// </summary>
        private void ClearAllClick(object sender, RoutedEventArgs e)
        {
            m_processor.SaveStep();
        }
    }
}
