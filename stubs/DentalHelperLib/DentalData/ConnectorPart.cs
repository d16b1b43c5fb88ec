// Stand-in for the CAD host's DentalData.ConnectorPart: the connector tooth part between bridge members (in the
// DentalHelperLib assembly, as its edit interface is a DentalProcessors type). No connector geometry is built here.
using DentalBaseDotNet;
using DentalProcessors;

namespace DentalData;

public class ConnectorPart : ToothPart
{
    public ConnectorPart() : base(ToothPartType.Connector) { }

    // The two teeth the connector joins and the parts of them it is attached to.
    public Tooth Tooth1 => Teeth.ElementAtOrDefault(0);
    public Tooth Tooth2 => Teeth.ElementAtOrDefault(1);
    public Tooth[] Tooth1And2 => new[] { Tooth1, Tooth2 };
    public ToothPart Part1 { get; set; }
    public ToothPart Part2 { get; set; }
    public ToothPart[] Part1And2 => new[] { Part1, Part2 };

    public ConnectorSizeType ConnectorSizeType { get; set; }
    public double ConnectorArea { get; set; }
    public double ConnectorWidth { get; set; }
    public double ConnectorHeight { get; set; }
    public CircularProfileCurve ProfileCurve { get; set; }
    public Vec3 m_BeltCenterOffset;

    public bool ConnectorMarkedForDelete { get; set; }
    public bool IsToothToTooth { get; set; }
    public bool IsToothToToothPossible { get; set; }
    public bool EnableToothToToothUserConstraints { get; set; }
    public bool IsBadConnector { get; set; }
    public bool ModifiedByUser { get; set; }
    public bool VisualizeConnectorThickness { get; set; }
    public bool? PullDownToGingivaDoneOnce { get; set; }
    public bool? PullDownToGingivaRequeryApplyOnNextUpdateCallEvenWhenMeshExists { get; set; }
    public ConnectorEditInterface EditInterface { get; set; }

    // Whether the bottom milling compensation may be switched on or off for this connector.
    public bool ConnectorShapeMillingCompensationOnBottomModeCouldBeUsedOptionally() => false;

    // The centre and control points are the host's connector geometry; there are none here to reset.
    public void ResetCenterPoints(bool keepUserOffsets) { }
    public void ResetControlPoints() { }

    // Looks up the connected parts again when they are missing; an error when the connector has no two parts.
    public RetVal UpdateToothPartToBeConnectedIfMissing(bool force) => Part1 != null && Part2 != null ? RetVal.OK : RetVal.ERROR;

    // The crown border safety interface is the host's geometry; none is generated here.
    public static void GenerateCrownBorderSafetyInterface(Tooth tooth, bool onlyIfMissing, out bool generated)
    {
        generated = false;
    }

    // Whether the tooth's case rules out the minimum distance to the scan data on the bottom.
    public static bool IsMinimumDistanceToScanDataOnBottomNotPossibleAtAll(Tooth tooth) => false;
    public static void CalculateToothToToothConnectorThicknessOnMergedMesh(ToothPart mergedMesh)
    {
    }
}
