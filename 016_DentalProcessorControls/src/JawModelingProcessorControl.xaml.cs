/*
 * A WPF control that drives a jaw-modeling processor. When activated, it makes each applicable
 * tooth's modifiable part freeformable and semi-transparent, subscribes to that part's mesh, mouse
 * and change events, and maps its move/rotate/scale and direction toggle buttons onto the viewer's
 * freeform settings. Freeform movements and left mouse-downs set the freeform direction from the
 * grabbed tooth's own axes before the processor reacts. Premanufactured teeth are re-synced with
 * their library tooth when their mesh changes, and the sync is deferred while a mouse button is
 * held. Accept finalizes the action, Reject undoes it (asking first if something changed), and
 * Dispose unsubscribes and restores the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Color = System.Drawing.Color;
using System.Windows;
using System.Windows.Forms;
using DentalConfig;
using DentalHelperLib;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class JawModelingProcessorControl : IProcessorControl
    {
        static JawModelingProcessorControl()
        {
        }

        public JawModelingProcessorControl()
        {
            InitializeComponent();
        }

        void checkBoxPrepareModel_Checked(object sender, RoutedEventArgs e)
        {
            // If PrepareJawModel fails, the box is unchecked and the method returns before any
            // tool window is opened; the resulting Unchecked event reaches an empty handler.
            if (!_processor.PrepareJawModel())
            {
                checkBoxPrepareModel.IsChecked = false;

                return;
            }

            // Adding Control
            //--------------We add here the controls 
            _JawModelingControlWindow = new JawModelingControl(_processor);

            if (_JawModelingControlWindow != null)
            {
                DentalCADWindow mainWindow = this.DentalCADWindow as DentalCADWindow;

                // The tool window opened here is closed by type in Dispose, but only when
                // _JawModelingControlWindow has been set.
                mainWindow.OpenToolWindow(new DentalToolWindowParameters(_JawModelingControlWindow, null, false));
            }
        }

        #region Fields

        /// <summary>
        /// The scene obtained in PrepareControlAction. The button handlers, the freeform and
        /// mouse-down handlers, Dispose and the helper-object methods all read it, so
        /// PrepareControlAction must run before any of them.
        /// </summary>
        Viewer _viewer ;

        JawModelingProcessor _processor;

        /// <summary>
        /// A static flag shared by every instance and exposed through IsActive. It is set true in
        /// PrepareControlAction and false in Accept, Reject and Dispose.
        /// </summary>
        static bool _isActive;

        /// <summary>
        /// Set by a freeform movement or a left mouse-down on a freeformable tooth part; Reject
        /// reads it to decide whether to ask for confirmation.
        /// </summary>
        bool _changedSomething = false;

        /// <summary>
        /// Non-null once the model has been prepared, which tells Dispose to close the tool window.
        /// </summary>
        JawModelingControl _JawModelingControlWindow= null;
        #endregion

        #region Properties
        public override IProcessor Processor
        {
            get
            {
                return _processor;
            }
            set
            {
                // The cast throws InvalidCastException for any other processor type; null passes
                // through, which the finally block in Dispose relies on.
                _processor = (JawModelingProcessor)value;
            }
        }
        /// <summary>
        /// Returns the title of the ProcessorControl (not necessarily the same as returned by IProcessor.Title
        /// </summary>
        public override string Title
        {
            get
            {
                return ConfigBase.Translation["DentalProcessors.JawModelingProcessor.Title"];
            }
        }

        public static bool IsActive
        {
            get
            {
                return _isActive;
            }
        }

        #endregion

        /// <summary>
        /// The freeform type that buttonMove_Checked applies; in this code it stays Any.
        /// </summary>
        FreeformType _moveType = FreeformType.Any;

        #region IProcessorControl Implementation

        public override void PrepareControlAction()
        {
            // The flag is raised first, so it is already true if the applicable-teeth check below
            // throws.
            _isActive = true;

            Processor.PrepareAction();

            // The saved flags are put back by RestoreTransparencyAndMouseColliderFlag in Dispose;
            // bridges and implant visualizations then stop acting as mouse colliders while the
            // control is active.
            this.SaveTransparencyAndMouseColliderFlag();
            this.DisableMouseColliderForType( ToothPartType.Bridge );
            this.DisableMouseColliderForType( ToothPartType.ImplantVisualization );

            // Zero applicable teeth throws, but only after PrepareAction and the flag save have
            // already run.
            if (_processor.ApplicableTeeth.Count < 1)
            {
                throw new Exception("JawModelingProcessor.PrepareControlAction called, but applicable teeth count < 1");
            }

            using (HourGlassHolder gg = new HourGlassHolder())
            {
                _viewer = GetScene();
                // Freeforming is switched off for the whole scene during setup, then re-allowed
                // only on the parts to modify; the left button is enabled again only at the end of
                // this block.
                _viewer.FreeformButtons = ViewerMouseButtons.None;
                foreach (ViewerObject viewerObject in _viewer.ViewerObjects)
                    viewerObject.FreeformingAllowed = false;

                foreach (var t in _processor.ApplicableTeeth)
                {
                    // GetPartToModify results that are null or not a ToothPart are skipped, so
                    // those teeth get no handlers and stay locked.
                    ToothPart p = _processor.GetPartToModify(t) as ToothPart;

                    if (p != null)
                    {
                        p.ApplyTransformationToMeshUsingJawMatrix();
                        p.FreeformingAllowed = true;
                        // Each part gets the jaw-matrix transformation applied to its mesh before
                        // it becomes freeformable and drawn at 0.6 opacity.
                        p.Opacity = 0.6;

                        // Dispose removes these handlers again.
                        p.OnMeshChanged -= _OnMeshChanged;
                        // Each handler is removed before it is added, so exactly one subscription
                        // remains when PrepareControlAction runs again through
                        // ReattachExistingProcessor.
                        p.OnMeshChanged += _OnMeshChanged;
                        p.OnMouseDownObject -= toothpart_OnMouseDownObject;
                        p.OnMouseDownObject += toothpart_OnMouseDownObject;
                        p.OnMouseUpObject -= toothpart_OnMouseUpObject;
                        p.OnMouseUpObject += toothpart_OnMouseUpObject;
                        t.OnChanged -= t_OnChanged;
                        t.OnChanged += t_OnChanged;

                    }
                }

                // buttonMove_Checked is called directly because setting IsChecked to true when it
                // is already true raises no Checked event, and the move settings would otherwise
                // not be applied.
                buttonMove.IsChecked = true;
                buttonMove_Checked(null, null);
                buttonAny.IsChecked = true;
                // If the box was unchecked, this raises Checked, which prepares the jaw model and
                // opens the tool window.
                checkBoxPrepareModel.IsChecked = true;

                // The same remove-then-add pattern applies to the scene-wide event; removal with a
                // new delegate instance works because delegates compare equal by target and
                // method.
                GetScene().OnViewerFreeformMovement -= new OnViewerFreeformMovementEventHandler(this.toothpart_OnFreeformMovementObject);
                GetScene().OnViewerFreeformMovement += new OnViewerFreeformMovementEventHandler(this.toothpart_OnFreeformMovementObject);

                // The ray accelerators are built after every part has had its jaw matrix applied.
                GetScene().InitMeshAcceleratorsForRays();

                // After we are done with modifying objects by loaded state,
                // we allow free modification.
                _viewer.FreeformButtons = ViewerMouseButtons.Left; 
            }

            this.EnableFreeformGrayOut(true);
            this.UpdateTransparencyAndVisibilityFlag();
        }

        /// <summary>
        /// A freeformable tooth part marks the session as changed and points the freeform direction
        /// along one of its tooth's axes. The checks are separate ifs, so a later checked button
        /// overrides an earlier one; for example, with BL and OC both checked, the occlusal axis
        /// wins. MDBL and OC both use the occlusal axis. Freeformable objects that are not tooth
        /// parts skip the direction step but are still forwarded to the processor.
        /// </summary>
        public void toothpart_OnFreeformMovementObject(
            ViewerObject vobj, Matrix4 mat,
            ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            
            
            if (_processor == null || vobj == null)
                return;

            if ( !vobj.FreeformingAllowed ) return;


            ToothPart p = vobj as ToothPart;
            if (p != null)
            {
                _changedSomething = true;

                var tooth = p.Tooth;
                var xxx = _viewer.FreeformSettings;
                if (buttonMDBL.IsChecked==true)
                {
                    xxx.Direction = tooth.AxisOcclusal;
                }
                if (buttonMD.IsChecked == true)
                {
                    xxx.Direction = tooth.AxisMesial;

                }
                if (buttonBL.IsChecked == true)
                {
                    xxx.Direction = tooth.AxisBuccal;

                }
                if (buttonOC.IsChecked==true)
                {
                    xxx.Direction = tooth.AxisOcclusal;
                }
                _viewer.FreeformSettings = xxx;
            }

            _processor.ReactToViewerFreeformMovement(vobj, mat, vobjThatWasOriginallyMovedByMouseIfDifferent);
        }

        /// <summary>
        /// Only additions count, and only when the added part is the part the processor modifies
        /// for its tooth; that part is made freeformable and tagged once with this processor's
        /// type.
        /// </summary>
        void t_OnChanged(object sender, ChangedEventArgs e)
        {
            if (Processor == null) return;
            if (e.WasAdded == false) return;

            // This is called when someone modified using ToothPart::Modify.
            // This could be a concurrent thread that is not the master viewer
            // thread. The modification makes directly accesses the tooth model,
            // so we have pretty okay chances here for modifying the ArcMesh.

            // We can't have a write lock synchronous check problem, because this is only called
            // if it wasn't an Undo operation.
            if (e.Part.Tooth != null &&
                _processor.GetPartToModify(e.Part.Tooth) == e.Part)
            {
                MakePartFreeformable(e.Part);

                // The Get check keeps SetProcessorsUsed from being called again for a part that is
                // already tagged.
                if (e.Part.GetProcessorsUsed(Processor.GetType()) == false)
                    e.Part.SetProcessorsUsed(Processor.GetType());
            }
        }

        /// <summary>
        /// Only single-tooth ToothParts whose tooth has a premanufactured reconstruction type are
        /// handled. While any mouse button is held, the tooth is updated from its library tooth
        /// (unless the mouse view is active) and the event is requested again later. Once the
        /// buttons are released, the update runs, optionally snaps the model back to library scale,
        /// re-processes mesh events and forces a redraw.
        /// </summary>
        public void _OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged,
            bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            if (_processor == null) return;

            ToothPart p = objThatChanged as ToothPart;

            if (p == null) return;  // we don't care about changes in other types

            Tooth t = p.Tooth;

            // Parts spanning more than one tooth are ignored, as are parts with no tooth.
            if (t == null || p.Teeth.Count > 1) return;

            if (ReconstructionTypeCollection.PreManufactured.Contains(t.ReconstructionType))
            {
                if (System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
                {
                    // If an operation handles models only while undoing and redoing or is running
                    // itself only after mouse up, we can totally get rid of this if clause.
                    if (p.Scene.IsMouseViewIsActivated == false)  // IsMouseDown is not really useful for, e.g., the Rotate All
                        LoadToothmodelProcessor.UpdatePreManufacturedToothFromLibraryTooth(t, false);

                    sendLaterAgainPlease = true;
                }
                else
                {
                    LoadToothmodelProcessor.UpdatePreManufacturedToothFromLibraryTooth(t, false);

                    if (Config.ApplicationSettings.Premanufactured_AlwaysSnapModelsToScale)
                    {
                        LoadToothmodelProcessor.UpdatePreManufacturedToothToLibraryTooth(t, false);
                        // After snapping to the library tooth's scale, the mesh-changed events are
                        // re-processed so listeners see the new vertex data.
                        objThatChanged.ProcessMeshChangedEvents(false, true);
                    } 

                    p.Scene.EnforceDrawNow();
                }
            }
        }

        /// <summary>
        /// Only a left-button press on a freeformable tooth part counts. It marks the session as
        /// changed and chooses the freeform direction with the same button-to-axis rules as the
        /// freeform movement handler, so the direction is in place before the drag starts.
        /// </summary>
        public void toothpart_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_processor == null || argsMayBeNull == null)
                return;

            var args = argsMayBeNull.MouseEventArgs;

            if (args.Button != MouseButtons.Left)
                return;

            ToothPart p = argsMayBeNull.ObjectPartInfo.obj as ToothPart;

            if (p == null || !p.FreeformingAllowed) return;

            _changedSomething = true;

            var tooth = p.Tooth;
            var xxx = _viewer.FreeformSettings;
            if (buttonMDBL.IsChecked==true)
            {
                xxx.Direction = tooth.AxisOcclusal;
            }
            if (buttonMD.IsChecked == true)
            {
                xxx.Direction = tooth.AxisMesial;
            }
            if (buttonBL.IsChecked == true)
            {
                xxx.Direction = tooth.AxisBuccal;
            }
            if (buttonOC.IsChecked==true)
            {
                xxx.Direction = tooth.AxisOcclusal;
            }      
            _viewer.FreeformSettings = xxx;

        }

        public void toothpart_OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_processor == null || argsMayBeNull == null)
                return;

            var button = argsMayBeNull.MouseEventArgs.Button;  // not used, but read for ensuring that it isn't null
        }

        /// <summary>
        /// A null Processor makes this a no-op, and the finally block nulls it, so a second Dispose
        /// does nothing. If any step throws, base.Dispose is skipped, but Processor is still
        /// cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Processor == null) return;
            
            try
            {
                if (_JawModelingControlWindow  != null)
                {
                    var mainWindow = this.DentalCADWindow as DentalCADWindow;
                    mainWindow.CloseToolWindow(typeof(JawModelingControl), false);
                }

                if (undoRedoControl != null)
                    undoRedoControl.UndoRedoControlInformation = null;

                _viewer.FreeformButtons = ViewerMouseButtons.None;
                var freeformSettings = _viewer.FreeformSettings;
                // The direction constraint is reset to Any and all-object transforming is turned
                // off, so later tools start from an unconstrained state.
                freeformSettings.DirectionType = FreeformDirectionType.Any;
                freeformSettings.MoveRotateScaleAll = false;  // if it was still enabled
                _viewer.FreeformSettings = freeformSettings;

                this.DisableFreeformGrayOut();

                GetScene().OnViewerFreeformMovement -= new OnViewerFreeformMovementEventHandler(this.toothpart_OnFreeformMovementObject);

                // The same teeth and parts as in PrepareControlAction are walked, so each handler
                // added there is removed here.
                foreach (Tooth t in _processor.ApplicableTeeth)
                {
                    ToothPart p = _processor.GetPartToModify(t) as ToothPart;

                    if (p != null)
                    {
                        p.FreeformingAllowed = false;
                        p.OnMeshChanged -= _OnMeshChanged;

                        p.OnMouseDownObject -= toothpart_OnMouseDownObject;
                        p.OnMouseUpObject -= toothpart_OnMouseUpObject;

                        t.OnChanged -= t_OnChanged;
                    }
                }

                this.RestoreTransparencyAndMouseColliderFlag();
                _isActive = false;
                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        void MakePartFreeformable(ToothPart p)
        {
            p.FreeformingAllowed = true;
        }

        /// <summary>
        /// Processor is replaced before PrepareControlAction reruns the whole setup;
        /// remove-then-add subscriptions keep the handlers from doubling.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            Processor = processor;
            PrepareControlAction();
        }


        /// <summary>
        /// Unlike Reject, a null processor here throws instead of returning true.
        /// </summary>
        public override bool Accept()
        {
            if (_processor == null)
                throw new Exception("Tried to accept placement correction, but processor is null");

            _processor.FinalizeAction();
            _isActive = false;

            return true;
        }

        public override bool Reject()
        {
            if (_processor == null)
                return true;

            // Confirmation is asked only after a change. A declined confirmation returns false
            // without undoing, and the control stays active.
            if (_changedSomething)
            {
                if (!AskForReject())
                    return false;
            }

            _processor.UndoAction();
            _isActive = false;
            return true;
            
        }
        /// <summary>
        /// Applies _moveType with passive deformation off and re-enables MDBL, which rotate mode
        /// disables.
        /// </summary>
        private void buttonMove_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            v.type = _moveType;
            v.PassiveDeformationEnabled = FreeformPassiveDeformationMethod.None;
            _viewer.FreeformSettings = v;
            buttonMDBL.IsEnabled = true;

        }

        /// <summary>
        /// In rotate mode the MD and BL buttons are relabelled as tilts about the other axis. MDBL
        /// becomes unavailable, so a checked MDBL is switched to Any.
        /// </summary>
        private void buttonRotate_Checked(object sender, RoutedEventArgs e)
        {

            buttonMD.Content = ConfigBase.Translation["BuccalLingualTilt"];
            buttonBL.Content = ConfigBase.Translation["MesialDistalTilt"];

            FreeformSettings v = _viewer.FreeformSettings;
            v.type = FreeformType.Rotate;
            v.PassiveDeformationEnabled = FreeformPassiveDeformationMethod.None;


            _viewer.FreeformSettings = v;
            if (buttonMDBL.IsChecked == true)
                buttonAny.IsChecked = true;
            buttonMDBL.IsEnabled = false;
        }

        /// <summary>
        /// Restores the translation-only labels that rotate mode replaced.
        /// </summary>
        private void buttonRotate_Unchecked(object sender, RoutedEventArgs e)
        {

            buttonMD.Content = ConfigBase.Translation["MesialDistalOnly"];
            buttonBL.Content = ConfigBase.Translation["BuccalLingualOnly"];
        }

        /// <summary>
        /// Any checked or indeterminate gives uniform Scale; only an unchecked Any gives
        /// ScaleAxial. The direction type is set whenever Any is not true; for example, Any
        /// unchecked with MDBL checked yields ScaleAxial with AxialOnlyUpperLower.
        /// </summary>
        private void buttonScale_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            v.PassiveDeformationEnabled = FreeformPassiveDeformationMethod.None;

            if (buttonAny.IsChecked != false)
                v.type = FreeformType.Scale;
            else
                v.type = FreeformType.ScaleAxial;

            if (buttonAny.IsChecked != true)
            {
                if (buttonMDBL.IsChecked!=true)
                    v.DirectionType = FreeformDirectionType.Axial;
                else
                    v.DirectionType = FreeformDirectionType.AxialOnlyUpperLower;
            }

            _viewer.FreeformSettings = v;
            v.PassiveDeformationEnabled = FreeformPassiveDeformationMethod.None;
            buttonMDBL.IsEnabled = true;
        }

        /// <summary>
        /// A uniform Scale becomes ScaleAxial and the direction type becomes Axial; the actual axis
        /// vector is set per tooth in the mouse-down and freeform handlers. Only this handler also
        /// clears passive deformation.
        /// </summary>
        private void buttonBL_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            if (v.type == FreeformType.Scale) v.type = FreeformType.ScaleAxial;
            v.DirectionType = FreeformDirectionType.Axial;
            if (v.type == FreeformType.ScaleAxial) v.DirectionType = FreeformDirectionType.Axial;
            v.PassiveDeformationEnabled = FreeformPassiveDeformationMethod.None;
            _viewer.FreeformSettings = v;
        }

        /// <summary>
        /// Same conversion as BL; the mesial axis is chosen later from the grabbed tooth.
        /// </summary>
        private void buttonMD_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            if (v.type == FreeformType.Scale) v.type = FreeformType.ScaleAxial;
            v.DirectionType = FreeformDirectionType.Axial;
            if (v.type == FreeformType.ScaleAxial) v.DirectionType = FreeformDirectionType.Axial;
            _viewer.FreeformSettings = v;
        }
        /// <summary>
        /// Same conversion as BL; the occlusal axis is chosen later from the grabbed tooth.
        /// </summary>
        private void buttonOC_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            if (v.type == FreeformType.Scale) v.type = FreeformType.ScaleAxial;
            v.DirectionType = FreeformDirectionType.Axial;
            if (v.type == FreeformType.ScaleAxial) v.DirectionType = FreeformDirectionType.Axial;
            _viewer.FreeformSettings = v;
        }
        /// <summary>
        /// Reverses the axial conversion: ScaleAxial goes back to uniform Scale with an
        /// unconstrained direction.
        /// </summary>
        private void buttonAny_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            if (v.type == FreeformType.ScaleAxial) v.type = FreeformType.Scale;
            v.DirectionType = FreeformDirectionType.Any;
            _viewer.FreeformSettings = v;
        }
        /// <summary>
        /// Sets a fixed +Z direction with an upper/lower-only constraint, or its axial form when
        /// scaling. The mouse-down handler then replaces Direction with the grabbed tooth's
        /// occlusal axis.
        /// </summary>
        private void buttonMDBL_Checked(object sender, RoutedEventArgs e)
        {
            FreeformSettings v = _viewer.FreeformSettings;
            if (v.type == FreeformType.Scale) v.type = FreeformType.ScaleAxial;
            v.Direction = new Vec3(0, 0, 1);
            v.DirectionType = FreeformDirectionType.OnlyUpperLower;
            if (v.type == FreeformType.ScaleAxial) v.DirectionType = FreeformDirectionType.AxialOnlyUpperLower;
            _viewer.FreeformSettings = v;
        }

        public void controlFrame_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
        }

        public void controlFrame_OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
        {
        }

        public void controlFrame_OnMouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Unchecking does not close the tool window; it stays open until Dispose.
        /// </summary>
        void checkBoxPrepareModel_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a fully opaque, shiny sphere that mouse rays pass through but that can still be
        /// freeformed. It is optionally recorded in the given list, added to the viewer and
        /// returned to the caller.
        /// </summary>
        private SphereObject AddSphereToViewer(Vec3 center, double radius, Color color,
            List<ViewerObject> listToAddItemTo)
        {
            SphereObject helpSphere = new SphereObject(_viewer, center, radius, false);
            helpSphere.ColorAmbient = color;
            helpSphere.SetColorDiffuseAndSpecular(color);
            helpSphere.ColorShininess = 1.0;
            helpSphere.Opacity = 1.0;
            helpSphere.IsMouseCollider = MouseColliderState.Transparent;
            helpSphere.FreeformingAllowed = true;

            if (listToAddItemTo != null)
                listToAddItemTo.Add(helpSphere);
            _viewer.AddObject(helpSphere);
            return helpSphere;
        }

        /// <summary>
        /// Builds a filled cylinder of radius 0.3 between two points. For example, from (0,0,0) to
        /// (0,0,10), between has length 10, the center is (0,0,5), the axis is (0,0,1) and the
        /// length argument passed is 5.
        /// </summary>
        private void AddSegmentToViewer(Vec3 vStart, Vec3 vEnd, Color color, List<ViewerObject> listToAddItemTo)
        {
            Vec3 between = vEnd - vStart;
            double j = between.GetLength();
            Vec3 center = vStart + (between * 0.5);

            CylinderObject helpObject = new CylinderObject(
                _viewer, center, 0.3, between.GetNormalized(), j * 0.5, false);

            DrawStyle3D helpStyle = DrawStyle3D.Filled;
            helpObject.DrawStyle3D = helpStyle;
            helpObject.Opacity = 1;

            helpObject.SetColorDiffuseAndSpecular(color);
            helpObject.ColorAmbient = color;
            helpObject.ColorShininess = 1.0;


            if (listToAddItemTo != null)
                listToAddItemTo.Add(helpObject);

            _viewer.AddObject(helpObject);
        }
    }

    #endregion
}
