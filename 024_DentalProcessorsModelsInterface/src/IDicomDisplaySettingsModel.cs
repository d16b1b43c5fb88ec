using System.ComponentModel;
using DentalData;
using DentalBaseDotNet;

namespace DentalProcessors.Models.Interface;

/// <summary>
/// Contains functionality for configuring a <see cref="DicomScan"/>s display.
/// </summary>
public interface IDicomDisplaySettingsModel : INotifyPropertyChanged
{
    /// <summary>
    /// The dicom scan whose display is configured.
    /// </summary>
    DicomScan DicomData { get; }

    /// <summary>
    /// Depository for <see cref="ImplantPlanningData"/> associated with the current <see cref="CustomerContext"/> .
    /// </summary>
    ImplantPlanningData ImplantPlanningData { get; }

    /// <summary>
    /// Jaw currently viewed in planning menu. 
    /// </summary>
    IJaw Jaw { get; }

    #region UserDefinedAxes User Input

    /// <summary>
    /// Whether the <see cref="DicomScan.HeadScanBoundingBoxO"/> is oriented along <see cref="global::DentalData.Scene.GetDiagnosisMarker"/> or user defined axes.
    /// This only applies when user defined axis are available in the scene, otherwise the bounding box is always oriented by the default global coordinate system.
    /// </summary>
    bool UseUserDefinedAxesInsteadOfDefault { get; set; }
    
    /// <summary>
    /// Changes should raise PropertyChanged, since the interface extends INotifyPropertyChanged and
    /// the planning views bind to it. The clipped area is DicomHeadScanBoundingBoxOClipped, limited
    /// by the scan's minimum and maximum clip plane indices. Without user defined axes those
    /// indices run from zero to DicomScan.NumberOfPlanes. For example, a scan with 120 planes spans
    /// 0 to 120.
    /// </summary>
    bool VisualizeClippingAreaInImplantPlanningViews { get; set; }

    #endregion
    #region UserDefinedAxes General Data

    /// <summary>
    /// The minimum clipping plane index available along user defined axes.
    /// When user defined axis are not available this is zero.
    /// </summary>
    public int MinClipPlaneIndexForUserDefinedAxes { get; }

    /// <summary>
    /// The maximum clipping plane index available along user defined axes.
    /// When user defined axis are not available this is <see cref="DicomScan.NumberOfPlanes"/>.
    /// </summary>
    public int MaxClipPlaneIndexForUserDefinedAxes { get; }

    #endregion
    #region Explicit BoundingBox Properties

    /// <summary>
    /// The <see cref="BoundingBoxO"/> that is constructed from the most extreme <see cref="DicomScan.HeadScanVertices"/> along the <see cref="global::DentalData.Scene.GetDiagnosisMarker"/>'s axes (respectively up to 3 user defined axes in 3 dimensions).
    /// </summary>
    public OBox3 DicomHeadScanBoundingBoxO { get; }

    /// <summary>
    /// A position along a plane with the normals being the <see cref="GetUserDefinedAxesOTransformation"/> z-axis.
    /// This is either the diagnosis marker position, one of its handles or a user defined scene point.
    /// </summary>
    Vec3 JawPlanePosition { get; }
    
    /// <summary>
    /// True if user defined axes are available. These can be used to move the bounding box.
    /// <para/>
    /// This is purely informative for external consumers and should not be overridden publicly. 
    /// It must be guaranteed that this is true when <see cref="UseUserDefinedAxesInsteadOfDefault"/> is true and otherwise false.
    /// </summary>
    public bool AreUserDefinedAxesAvailable { get; }
    
    /// <summary>
    /// True when <see cref="AreUserDefinedAxesAvailable"/> is true and <see cref="UseUserDefinedAxesInsteadOfDefault"/> is true.
    /// <para/>
    /// This is purely informative for external consumers and should not be overridden publicly.
    /// </summary>
    public bool IsClippingAlongUserDefinedAxesPossible { get; }

    /// <summary>
    /// Near and far clipping plane of <see cref="DicomHeadScanBoundingBoxO"/> along user defined axes.
    /// Clip plane distanced corresponding to 
    /// <see cref="DicomScan.MinClipPlaneIndex"/> and <see cref="DicomScan.MaxClipPlaneIndex"/>.
    /// </summary>
    public OBox3 DicomHeadScanBoundingBoxOClipped { get; }

    /// <summary>
    /// If <see cref="UseUserDefinedAxesInsteadOfDefault"/> is active, this is the tooltip to inform the user of current clip plane limits set by the <see cref="global::DentalData.Scene"/>'s user defined axes.
    /// </summary>
    public string ClipAlongUserDefinedAxesTooltip { get; }

    #endregion
    #region Bounding Box Interface

    /// <summary>
    /// Determines the outer-most points between <see cref="DicomData.DicomScan"/> and the oriented <see cref="IJaw"/>.
    /// The computed box is oriented according to <see cref="DicomHeadScanBoundingBoxO"/> parameters.
    /// </summary>
    ABox3 GetBounds();

    /// <summary>
    /// Notifies oberservers that <see cref="DicomHeadScanBoundingBoxO"/> has changed. 
    /// To be used when bounding box was Interactivelly manipulated externally.
    /// </summary>
    /// <example>
    /// Allows clamping the external bounding box to the <see cref="DicomChoiceModelBase.DicomHeadScanBoundingBoxO"/> limits.
    /// </example>
    void RaiseDicomHeadScanBoundingBoxOChanged();

    /// <summary>
    /// Manually set the <see cref="DentalData.ImplantPlanningData.ImplantPlanningMaxRange"/> to a predefined, oriented, boundingbox.
    /// </summary>
    void SetUserDefinedBounds(ABox3 bounds);

    #endregion
}
