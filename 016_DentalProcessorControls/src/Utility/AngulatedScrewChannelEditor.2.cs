/*
 * Runs screw channel angle editing on teeth. A start call makes sure each tooth has a screw
 * channel part and builds a blue occlusal reference axis from it. It then builds a configured
 * edit-arrow axis at the same insertion point, replaces earlier angle-edit parts and attaches a
 * new AngleEditToothPart that forwards its finish event through this editor's
 * AngleEditActionFinishedEvent. While a part is being dragged, the asymmetric-axis constraint can
 * lock its rotation axis to a plane derived from the implant matrix, and deactivation just unlocks
 * it. Finishing removes and disposes only parts made by this editor's creator. Either start
 * overload sets the shared running flag, and only the list-based finish clears it.
 */
using DentalProcessors;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Messages;
using DentalData;
using System.Collections.Generic;
using System.Drawing;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// this control handles the way angle configuration is applied on a tooth
    /// </summary>
    public class AngulatedScrewChannelEditor
    {
        /// <summary>
        /// Handed to every new edit part; finishing removes only parts whose Creator is this same
        /// instance, and old parts from another creator are destroyed through their own creator.
        /// </summary>
        private IAngleEditToothPartCreator _creator;
        private bool _isAngleEditSessionRunning;

        public AngulatedScrewChannelEditor(IAngleEditToothPartCreator creator)
        {
            _creator = creator;
        }

        public event AngleEditToothPart.AngleEditActionEventHandler AngleEditActionFinishedEvent;

        public void StartAngleEditSession(List<Tooth> editTeeth)
        {
            // Only this list overload checks the flag, so single-tooth starts still run while a
            // session is active.
            if (_isAngleEditSessionRunning)
                return; //already running for selected teeth

            _isAngleEditSessionRunning = true;
            if (editTeeth != null)
            {
                foreach (var t in editTeeth)
                {
                    StartAngleEditSession(t);
                }
            }
        }

        /// <summary>
        /// If the tooth has no actual screw channel part, one is created on the implant geometry
        /// and added; if that creation returns null, the method does nothing.
        /// </summary>
        public void StartAngleEditSession(Tooth t)
        {
            if (_creator == null || t == null)
                return;
            var actual = t.ActualScrewChannelPart;
            if (actual == null)
            {
                actual = AbutmentBottomProcessor.CreateScrewChannelOnImplantGeometry(t, true);
                if (actual == null)
                    return;

                actual.SetColorAndOpacityByType();
                t.AddPart(actual);
            }

            var screwChannelPart = t[ToothPartType.ScrewChannel]; //this part is used for axis position only... not rendered
            if (screwChannelPart == null)
                return;

            //determine axis defaults
            var insertionBoundingBox = actual.GetBoundingBoxO_XY(-actual.AxisOcclusal);
            // Both axes share this point (the channel centre projected onto the bounding box face
            // towards -AxisOcclusal) and this offset, e.g. a box z length of 3 gives an offset of
            // -4.98.
            var insertionPoint = insertionBoundingBox.GetPlane(-actual.AxisOcclusal).projectPoint(actual.GetCenter());
            var offsetAxis = -1.66f * (float)insertionBoundingBox.AxisLengths.z;
            Color axisColor = Color.Blue;
            var infoActual = AxisInfo3D.CreateOcclusalAxisInfo3D(t, screwChannelPart, insertionPoint, offsetAxis, axisColor);

            //define initial parameter

            //crestal arrows color
            var arrowColor = Config.ColorParams.GetColor("InsertionDirection.EditArrowColor", Color.Green);
            //edit arrow info
            var arrowInfo3D = AxisEditInfo3D.CreateOcclusalAxisInfo3D(t, actual, insertionPoint, offsetAxis, arrowColor);
            arrowInfo3D.ShowSecondaryArrows = Config.ApplicationSettings.AbutmentEditScrewChannelsWithSecondaryArrows;
            //ball color 
            arrowInfo3D.BallColor = arrowColor;
            //display formatting
            arrowInfo3D.AngleDisplayDigits = Config.ApplicationSettings.AbutmentEditScrewChannelsAngleDisplayDigits;
            arrowInfo3D.AlwaysSnapsToInteger = Config.ApplicationSettings.AbutmentEditScrewChannelsSnapToInteger;
            //min/max angles
            double minAngleInRad = 0;
            double maxAngleInRad = 0;
            // Both limits stay 0 unless the helper writes them through the ref parameters.
            AbutmentBottomProcessor.GetScrewChannelMinMaxDirectionAngleInRad(t, ref minAngleInRad, ref maxAngleInRad);
            arrowInfo3D.MinAngleInRad = minAngleInRad;
            arrowInfo3D.MaxAngleInRad = maxAngleInRad;
            //starting rotation plane
            arrowInfo3D.InitialPlaneNormal = arrowInfo3D.AxisScaled.Cross(-infoActual.AxisScaled).GetNormalized();

            //remove old edits
            foreach (ToothPart p in t.GetAllPartsByType(ToothPartType.ScrewChannelAngleEdit))
            {
                // Every part of the angle-edit type is removed and disposed, even one that is not
                // an AngleEditToothPart; for those that are, the handlers currently held by this
                // editor's event are unsubscribed first.
                var oldAngleEditPart = p as AngleEditToothPart;
                if (oldAngleEditPart != null)
                {
                    oldAngleEditPart.AngleEditActionFinishedEvent -= AngleEditActionFinishedEvent; //remove event registration

                    // The old creator is asked to destroy the part only when it is a different
                    // instance, and it is given this editor's creator.
                    var oldCreator = oldAngleEditPart.Creator;
                    if (oldCreator != null)
                        if (!object.ReferenceEquals(_creator, oldCreator))
                            oldCreator.Destroy(oldAngleEditPart, _creator);
                }
                p.RemovePart();
                p.Dispose();
            }

            //create a new toothpart and handle events
            var tp = new AngleEditToothPart(_creator, actual.Scene, arrowInfo3D, infoActual, false);
            // This subscribes the handlers the editor's event holds right now; handlers added to
            // the editor later are not attached to this part.
            tp.AngleEditActionFinishedEvent += AngleEditActionFinishedEvent;

            t.AddPart(tp);
            if (actual != null)
            {
                // The new part is hidden only when the actual channel has triangles and is itself
                // hidden, so an empty channel mesh leaves the edit part visible.
                if (actual.TriangleCount != 0)
                {
                    if (!actual.Visible)
                    {
                        tp.Visible = false;
                    }
                }
            }
            _isAngleEditSessionRunning = true;
        }

        /// <summary>
        /// the reference point for this feature is the apex center of the screw channel. This reference point must be on the asymmetrical axis
        /// (which is projecting the implant axis) and also on the AngleEditPart drag manipulator axis
        /// therefore both axis are crossed together to determine drag manipulator axis
        /// </summary>
        /// <param name="editTeeth"></param>
        public void ActivateAxisAsymmetricalAxisImplantConstraint(List<Tooth> editTeeth)
        {
            foreach (var t in editTeeth)
            {
                var angleEditPart = t[ToothPartType.ScrewChannelAngleEdit] as AngleEditToothPart;
                if (angleEditPart != null)
                {
                    // The constraint applies only during a drag and only if not already locked, so
                    // the axis is recomputed once per lock until deactivated.
                    if (angleEditPart.IsDragging)
                    {
                        if (!angleEditPart.IsLockedToPlane)
                        {
                            var implantPart = t[ToothPartType.Abutment];
                            if (implantPart != null)
                            {
                                if (t.ImplantConfig != null)
                                {
                                    // A missing stored matrix falls back to Matrix4.Zero and the
                                    // tooth is skipped.
                                    var impMat = implantPart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Zero);
                                    if (!impMat.isZero)
                                    {
                                        var someVector = impMat.MultDirMatrix(t.ImplantConfig.SelectedAxisAsymmetric);

                                        // The cross product is perpendicular to both the
                                        // transformed asymmetric axis and the implant axis;
                                        // multiplying by its dot with the current rotation axis
                                        // makes the result point to the same side as that axis
                                        // before normalising (a negative dot flips it).
                                        var crossProduct = someVector.Cross(t.AxisImplant);
                                        var scaledcro = crossProduct.Dot(angleEditPart.RotationAxis);
                                        angleEditPart.RotationAxis = (crossProduct * scaledcro).GetNormalized();
                                        angleEditPart.IsLockedToPlane = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the lock flag; the rotation axis set during activation is left as it is.
        /// </summary>
        public void DeactivateAxisAsymmetricalAxisImplantConstraint(List<Tooth> editTeeth)
        {
            foreach (var t in editTeeth)
            {
                var angleEditPart = t[ToothPartType.ScrewChannelAngleEdit] as AngleEditToothPart;
                if (angleEditPart != null)
                {
                    if (angleEditPart.IsLockedToPlane)
                    {
                        angleEditPart.IsLockedToPlane = false;
                    }
                }
            }
        }

        public void FinishAngleEditSession(List<Tooth> editTeeth)
        {
            // Cleared even when the list is null, which allows the next list-based start.
            _isAngleEditSessionRunning = false;

            if (editTeeth != null)
            {
                foreach (var t in editTeeth)
                {
                    FinishAngleEditSession(t);
                }
            }
        }

        public void FinishAngleEditSession(Tooth t)
        {
            if (t == null)
                return;
            var angleEditPart = t[ToothPartType.ScrewChannelAngleEdit] as AngleEditToothPart;
            // A tooth whose edit part came from another creator keeps it.
            if (angleEditPart == null || !object.ReferenceEquals(angleEditPart.Creator, _creator))
                return;
            angleEditPart.AngleEditActionFinishedEvent -= AngleEditActionFinishedEvent; //remove event registration
            t.RemovePart(angleEditPart);
            angleEditPart.Dispose();
            angleEditPart = null;
        }
    }
}
