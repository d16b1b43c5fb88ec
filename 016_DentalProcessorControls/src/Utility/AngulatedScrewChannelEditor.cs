/*
 * Runs an interactive edit session for the angle of an implant's angulated screw channel, with one
 * angle-edit part per tooth. Starting a session makes sure the tooth has a screw-channel part,
 * builds a fixed reference axis and a draggable, limited edit axis, removes any leftover
 * angle-edit parts, and attaches a new one. While a tooth is being dragged, the edit can be locked
 * to a plane derived from the implant's asymmetric axis. Finishing a session removes and disposes
 * only the parts made by this editor's creator. Finish handlers registered on this editor are
 * passed on to every part it creates.
 */
using System.Collections.Generic;
using System.Drawing;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.Utility
{
    public class AngulatedScrewChannelEditor
    {
    /// <summary>
    /// Guards only the list overload of StartAngleEditSession against starting twice; the
    /// single-tooth overload ignores it, and only the list overload of FinishAngleEditSession
    /// clears it.
    /// </summary>
    private bool _isAngleEditSessionRunning = false;

    /// <summary>
    /// Holds the combined handlers and attaches them to each new AngleEditToothPart. Delegates are
    /// immutable, so a part keeps the handlers present when it was created; handlers added later
    /// reach only parts created afterwards.
    /// </summary>
    private AngleEditToothPart.AngleEditActionEventHandler _AngleEditActionFinishedEvent;

    public event AngleEditToothPart.AngleEditActionEventHandler AngleEditActionFinishedEvent
    {
        add
        {
            _AngleEditActionFinishedEvent += value;
        }
        remove
        {
            _AngleEditActionFinishedEvent -= value;
        }
    }

    private IAngleEditToothPartCreator _creator;

    public AngulatedScrewChannelEditor(IAngleEditToothPartCreator creator)
        {
            this._creator = creator;
        }

    /// <summary>
    /// Sets the flag before the loop, so a second call returns at once until
    /// FinishAngleEditSession(List) clears it; a null list still marks the session as running.
    /// </summary>
    public void StartAngleEditSession(List<Tooth> editTeeth)
        {
            if (_isAngleEditSessionRunning)
                return;

            this._isAngleEditSessionRunning = true;

            if (editTeeth != null)
            {
                foreach (Tooth editedTooth in editTeeth)
                    this.StartAngleEditSession(editedTooth);
            }
        }

    public void StartAngleEditSession(Tooth t)
        {
            if (this._creator == null || t == null)
                return;

            // When the tooth has no angulated channel yet, one is built from the implant geometry,
            // coloured by its type and attached; if building fails, no session starts.
            ToothPart SCI = t[ToothPartType.AngulatedScrewChannels];
            if (SCI == null)
            {
                SCI = AbutmentBottomProcessor.CreateScrewChannelOnImplantGeometry(t, true);
                if (SCI == null)
                    return;
                SCI.SetColorAndOpacityByType();
                t.AddPart(SCI);
            }

            // The angled-channel geometry part is the anchor for the fixed reference axis, so
            // without it no session starts.
            ToothPart mark = t[ToothPartType.AngledScrewChannelGeometry];
            if (mark == null)
                return;
            
            OBox3 bScrew = SCI.GetBoundingBoxO_XY(-SCI.AxisOcclusal);
            // Both axes start at the centre of the channel, projected onto the face of its
            // oriented bounding box that lies toward -AxisOcclusal.
            Vec3 startPoint = bScrew.GetPlane(-SCI.AxisOcclusal).projectPoint(SCI.GetCenter());
            // Computed in float and then widened; for a box z length of 6 it gives -1.66 * 6 =
            // -9.96.
            double threshold = -1.66f * (float)bScrew.AxisLengths.z;

            Color referenceColor = Color.Blue;
            AxisInfo3D refAxis = AxisInfo3D.CreateOcclusalAxisInfo3D(t, mark, startPoint, threshold, referenceColor);

            Color editArrowColor = Config.ColorParams.GetColor("InsertionDirection.EditArrowColor", Color.Green);
            var editAxis = AxisEditInfo3D.CreateOcclusalAxisInfo3D(t, SCI, startPoint, threshold, editArrowColor);
            editAxis.ShowSecondaryArrows = Config.ApplicationSettings.AbutmentEditScrewChannelsWithSecondaryArrows;
            editAxis.BallColor = editArrowColor;
            editAxis.AngleDisplayDigits = Config.ApplicationSettings.AbutmentEditScrewChannelsAngleDisplayDigits;
            editAxis.AlwaysSnapsToInteger = Config.ApplicationSettings.AbutmentEditScrewChannelsSnapToInteger;

            double minAngle = 0.0;
            double maxAngle = 0.0;
            // The limits must be initialised because they are passed by ref; they stay 0.0 unless
            // the restriction lookup writes them.
            AbutmentBottomProcessor.GetScrewChannelRestrictions(t, ref minAngle, ref maxAngle);
            editAxis.MinAngleInRad = minAngle;
            editAxis.MaxAngleInRad = maxAngle;

            Vec3 normal = editAxis.AxisScaled;
            // The cross product of the edit axis with the negated reference axis is perpendicular
            // to both, giving the normal of the plane in which they start to differ.
            normal = normal.Cross(-refAxis.AxisScaled);
            editAxis.InitialPlaneNormal = normal.GetNormalized();            

            // check that there are no old AngleEditToothPart-objects still present.
            // normally there should exist none but a user might have undone 
            // and then redone a session, this will result in two ongoing
            // sessions. the old session will never get destroyed.
            var oldSession = t.GetAllPartsByType(ToothPartType.AngleEdit);
            foreach(ToothPart tp in oldSession)
            {
                var angleEdit = tp as AngleEditToothPart;
                if (angleEdit != null)
                {
                    // Detaches this editor's handlers before the stale part goes away, so it can
                    // no longer raise finish events to them.
                    angleEdit.AngleEditActionFinishedEvent -= _AngleEditActionFinishedEvent;

                    IAngleEditToothPartCreator otherCreator = angleEdit.Creator;
                    if ((otherCreator != null) && (this._creator != otherCreator))
                    {
                        // A part owned by another creator is first handed back to that creator,
                        // together with this creator, so the owner can tidy up its own state.
                        otherCreator.Destroy(angleEdit, this._creator);
                    }
                }

                // Every stale part is detached and disposed, whatever its owner or type.
                tp.RemovePart();
                tp.Dispose();
            }
            
            var appl = new AngleEditToothPart(
                _creator, 
                SCI.Scene, 
                editAxis, 
                refAxis, 
                false,
                Config.ApplicationSettings.HideAbutmentInsertionAngleNumberOnMouseOver);

            appl.AngleEditActionFinishedEvent += _AngleEditActionFinishedEvent;            

            t.AddPart(appl);

            // A channel that has geometry but is hidden also hides its editor, so no handle floats
            // over an invisible channel.
            if ((SCI != null) && (SCI.TriangleCount != 0) && !SCI.Visible)
            {
                appl.Visible = false;
            }

            this._isAngleEditSessionRunning = true;
        }

    /// <summary>
    /// Acts only on teeth whose edit part is being dragged and is not yet locked. The loop needs a
    /// non-null list.
    /// </summary>
    public void ActivateAxisAsymmetricalAxisImplantConstraint(List<Tooth> editTeeth)
        {
            foreach (var tooth in editTeeth)
            {
                var edit = tooth[ToothPartType.AngleEdit] as AngleEditToothPart;

                if (edit == null || !edit.IsDragging || edit.IsLockedToPlane)
                    continue;

                var geo = tooth[ToothPartType.TableGeo];
                if (geo == null || tooth.ImplantConfig == null)
                    continue;
                var selemtR = geo.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");
                // A missing or all-zero load matrix leaves the tooth unconstrained.
                if (selemtR != null && !((Matrix4)selemtR).isZero)
                {
                    var implantAxisAsymmetric = ((Matrix4)selemtR).MultDirMatrix(tooth.ImplantConfig.SelectedAxisAsymmetric);
                    var normal = implantAxisAsymmetric.Cross(tooth.AxisImplant);

                    // Scaling the normal by its dot product with the current rotation axis keeps
                    // the axis on the same side as before. For example, normal (0,0,1) and axis
                    // (0,0.6,-0.8) give a dot of -0.8, then (0,0,-0.8), which normalises to
                    // (0,0,-1).
                    var dot = normal.Dot(edit.RotationAxis);
                    edit.RotationAxis = (normal * dot).GetNormalized();

                    edit.IsLockedToPlane = true;
                }
            }
        }

    /// <summary>
    /// Clears the plane lock for every listed tooth, whether or not it is dragging; the rotation
    /// axis is left as the lock set it.
    /// </summary>
    public void DeactivateAxisAsymmetricalAxisImplantConstraint(List<Tooth> editTeeth)
        {
            foreach (var tooth in editTeeth)
            {
                var edit = tooth[ToothPartType.AngleEdit] as AngleEditToothPart;

                if (edit != null && edit.IsLockedToPlane)
                {
                    edit.IsLockedToPlane = false;
                }
            }
        }

    public void FinishAngleEditSession(List<Tooth> editTeeth)
        {
            // Cleared before the per-tooth cleanup, so a new session can start even if the list is
            // null.
            this._isAngleEditSessionRunning = false;

            if (editTeeth != null)
            {
                foreach (Tooth editedTooth in editTeeth)
                    this.FinishAngleEditSession(editedTooth);
            }
        }

    public void FinishAngleEditSession(Tooth t)
        {
            if (t == null)
                return;

            AngleEditToothPart et = t[ToothPartType.AngleEdit] as AngleEditToothPart;
            // Parts owned by another creator stay on the tooth untouched.
            if ((et == null) || (et.Creator != this._creator))
                return;

            et.AngleEditActionFinishedEvent -= _AngleEditActionFinishedEvent;

            t.RemovePart(et);
            et.Dispose();
            et = null;
        }
    }
}
