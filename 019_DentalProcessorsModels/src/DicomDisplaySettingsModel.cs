/*
 * Holds the display settings of a DICOM scan that belongs to a jaw, and derives the oriented box
 * used to clip that scan. DicomHeadScanBoundingBoxO returns the scan's own oriented box. When
 * user-defined axes are switched on and the jaw plane is valid, it instead returns a box on the
 * jaw plane axes that is sized to enclose the scan. DicomHeadScanBoundingBoxOClipped trims that
 * box with six planes placed from the relative bounds returned by GetBounds. The two toggles raise
 * change notifications only on a real change. The bounding-box notification is raised only by
 * RaiseDicomHeadScanBoundingBoxOChanged.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;

namespace DentalProcessors.Models;

public class DicomDisplaySettingsModel : NotifyPropertyChangedBase, IDicomDisplaySettingsModel
{
    private bool _useUserDefinedAxesInsteadOfDefault;
    private bool _visualizeClippingAreaInImplantPlanningViews;
    /// <summary>
    /// Relative bounds that GetBounds returns while user-defined axes are on; only
    /// SetUserDefinedBounds assigns it.
    /// </summary>
    private ABox3 _userDefinedBounds;
    
    public int MinClipPlaneIndexForUserDefinedAxes { get; } = 1; 
    /// <summary>
    /// Always six above the minimum, so with the default minimum of 1 this is 7.
    /// </summary>
    public int MaxClipPlaneIndexForUserDefinedAxes => MinClipPlaneIndexForUserDefinedAxes + 6; 

    public ImplantPlanningData ImplantPlanningData => Jaw.ImplantPlanningData;

    public IJaw Jaw { get; }

    public bool UseUserDefinedAxesInsteadOfDefault
    {
        get => _useUserDefinedAxesInsteadOfDefault;
        set
        {
            if(value == _useUserDefinedAxesInsteadOfDefault)
                return;

            _useUserDefinedAxesInsteadOfDefault = value;
            OnPropertyChanged(nameof(UseUserDefinedAxesInsteadOfDefault));
        }
    }

    public bool VisualizeClippingAreaInImplantPlanningViews
    {
        get => _visualizeClippingAreaInImplantPlanningViews;
        set
        {
            if (value == _visualizeClippingAreaInImplantPlanningViews)
                return;

            _visualizeClippingAreaInImplantPlanningViews = value;
            OnPropertyChanged(nameof(VisualizeClippingAreaInImplantPlanningViews));
        }
    }

    /// <summary>
    /// For each of the three box axes, h is the normalized axis scaled by that axis length, and the
    /// two planes sit along the segment from c - h to c + h. bounds.Min[i] of 0 puts the lower
    /// plane at c - h and 1 puts it at c + h. For example, Min 0.25 gives c - 0.5h, while Max 1
    /// leaves the upper plane at c + h.
    /// </summary>
    public OBox3 DicomHeadScanBoundingBoxOClipped
    {
        get
        {
            var bounds = GetBounds();
            var bbox = DicomHeadScanBoundingBoxO;
            var lengths = bbox.AxisLengths;
            var clips = new List<CPlane>();

            for (var i = 0; i < 3; i++)
            {
                var axis = bbox.GetAxis(i).GetNormalized();
                var c = bbox.Center;
                var h = axis*lengths[i];

                // The lower plane faces -axis and is moved inward by 2h times bounds.Min[i].
                clips.Add(new CPlane(-axis, c - h + (h*2*(bounds.Min[i]))));
                // The upper plane faces +axis and is moved inward by 2h times (1 - bounds.Max[i]).
                clips.Add(new CPlane(axis, c + h - (h*2*(1-bounds.Max[i]))));
            }

            // All six planes are built before any trimming, so each one uses the centre and
            // lengths of the untrimmed box.
            clips.ForEach(p => bbox.TrimByPlane(p));

            return bbox;
        }
    }

    public OBox3 DicomHeadScanBoundingBoxO
    {
        get
        {
            // Without a scan there is nothing to bound, so the empty box is returned.
            if (DicomData == null)
            {
                return OBox3.EmptyBox;
            }
            var bbox = DicomData.BoundingBoxO;

            // only the implantPlanning-PickedModes have access to the user defined plane
            if (!_useUserDefinedAxesInsteadOfDefault || !ImplantPlanningData.JawPlane.IsValid)
            {
                return bbox;
            }

            // Centred on the jaw plane position, with axes left, negated front and top.
            var userDefinedOrientedBox = new OBox3(ImplantPlanningData.JawPlanePosition,ImplantPlanningData.JawAxisLeft,-ImplantPlanningData.JawAxisFront,ImplantPlanningData.JawAxisTop);

            // Obtain the minimized version of the OBox3.
            for (var i = 0; i < 3; i++)
            {
                // Measures how far the scan box reaches along each user axis on either side of the
                // jaw plane position. The larger absolute reach becomes that axis length, so the
                // box stays symmetric about the position and still encloses the scan. For example,
                // a span of -30 to 50 gives a length of 50.
                bbox.GetSpan(userDefinedOrientedBox.GetAxis(i), out var minSign, out var maxSign, ImplantPlanningData.JawPlanePosition);
                var maxSigns = Math.Max(Math.Abs(minSign), Math.Abs(maxSign));
                userDefinedOrientedBox.SetAxisLength(i,maxSigns);
            }
            return userDefinedOrientedBox;
        }
    }

    public DicomScan DicomData { get; }

    public Vec3 JawPlanePosition => ImplantPlanningData?.JawPlanePosition ?? Vec3.Zero;

    public bool IsClippingAlongUserDefinedAxesPossible => Config.ApplicationSettings.ImplantPlanningMode;
    /// <summary>
    /// True only in implant planning mode, with planning data present and a valid jaw plane.
    /// </summary>
    public bool AreUserDefinedAxesAvailable => IsClippingAlongUserDefinedAxesPossible && ImplantPlanningData != null && ImplantPlanningData.JawPlane.isValid();
    /// <summary>
    /// Picks the enabled or the disabled tooltip translation key, depending on
    /// AreUserDefinedAxesAvailable.
    /// </summary>
    public string ClipAlongUserDefinedAxesTooltip => AreUserDefinedAxesAvailable ? ConfigBase.Translation["DicomViewControl.ClipUserDefinedAxesCheckbox.ToolTip"] : ConfigBase.Translation["DicomViewControl.ClipUserDefinedAxesCheckbox.Tooltip.Disabled"];

    public DicomDisplaySettingsModel(DicomScan scan, IJaw jaw)
    {
        _useUserDefinedAxesInsteadOfDefault = false;
        // User-defined axes always start off, while clipping visualization starts from the
        // application setting.
        _visualizeClippingAreaInImplantPlanningViews = Config.ApplicationSettings.DicomViewControlVisualizeClippingInImplantPlanningView;

        DicomData = scan;
        Jaw = jaw;

        OnPropertyChanged(nameof(AreUserDefinedAxesAvailable));
        OnPropertyChanged(nameof(IsClippingAlongUserDefinedAxesPossible));
        OnPropertyChanged(nameof(UseUserDefinedAxesInsteadOfDefault));
    }

    public ABox3 GetBounds()
    {
        // Chooses the bounds that DicomHeadScanBoundingBoxOClipped converts into planes: the
        // stored user bounds or the scan's own bounds.
        if (UseUserDefinedAxesInsteadOfDefault)
        {
            return _userDefinedBounds;
        }

        return DicomData.Bounds;
    }

    public void SetUserDefinedBounds(ABox3 bounds)
    {
        _userDefinedBounds = bounds;
    }

    /// <summary>
    /// The box getters compute their value on each read and raise nothing themselves, so this is
    /// the only notification for that property.
    /// </summary>
    public void RaiseDicomHeadScanBoundingBoxOChanged()
    {
        OnPropertyChanged(nameof(DicomHeadScanBoundingBoxO));
    }
}
