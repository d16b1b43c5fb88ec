// Stand-in for the CAD host's DentalProcessors.ConnectorProcessor: shapes the bridge connectors; the connector geometry is
// the host's kernel.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ConnectorProcessor : IProcessor
    {
        public enum BridgeType
        {
            Premolar,
            NotAllTeethTooth,
        }

        public class BridgeWithLength
        {
            public List<Tooth> bridge = new();
            public BridgeType bridgetype;
            public double length;
            public List<Vec3> arc_approx = new();
            public Matrix4 transformation = Matrix4.Identity;
        }

        public class BridgeSampleError
        {
            public ToothPart part;
            public List<Tooth> pillars = new();
            // The violated parameter with the found value (key) and the allowed limit (value).
            public KeyValuePair<ConstructionParam, KeyValuePair<double, double>> violatedParam;
            public bool isImplantConfigConstraint;
            public Vec3 normal;
            public Vec3 up;
            public Vec3 sliceposition;
        }

        // The connectors of the applicable teeth.
        public List<ConnectorPart> ApplicableConnectors => ApplicableTeeth.SelectMany(t => t.Parts.OfType<ConnectorPart>()).Distinct().ToList();

        public bool IsInsideConnectorProcessorControl { get; set; }
        public bool VirtualGingivaPresent { get; set; }
        public OutputForAutoTestSystemHelper.BridgeConstraintsData BridgeConstraintsData { get; set; }
        public UndoRedoControlInformation m_UndoRedoControlInformation;
        // Tooth pairs whose connector the user deleted.
        public List<KeyValuePair<Tooth, Tooth>> deletedConnectors = new();
        public List<ToothPart> m_AddedConnectors = new();
        // Connectors that could not be made tooth to tooth in the last run.
        public List<ConnectorPart> partsWithToothToToothError = new();

        // Building the connector meshes is the host's kernel; nothing is built here.
        public void RecreateConnectors(IEnumerable<Tooth> teeth, bool onlyMissing)
        {
        }

        // Measuring bridges, finding bridges and checking connector sizes are the host's geometry; nothing is found here.
        public static List<BridgeWithLength> CalculateBridgeLengths(List<Tooth> bridge, bool forcetable, OutputForAutoTestSystemHelper.BridgeConstraintsData bridgeConstraintsData = null)
            => new List<BridgeWithLength>();

        public static List<Tooth> FindTeethWithConnectorConstraintsConnectedTo(List<Tooth> teeth) => new List<Tooth>();

        public static List<ToothList> FindBridgesJoinedByVirtualGingivaOrConnectors(List<Tooth> teeth) => new List<ToothList>();

        public static bool CanMesialToothBeConnectedViaVirtualGingivaOnly(Tooth tooth) => false;

        public static Dictionary<ToothPart, ConstructionParamCollection> CheckConnectorSizeConstraints(List<Tooth> teeth, bool showErrors)
            => new Dictionary<ToothPart, ConstructionParamCollection>();
        // Checks the bridges' insertion directions for milling and shows what fails; the host's check is absent, so all pass here.
        public static bool CheckBridgeInsertionDirectionForMillingAndShowError(List<List<Tooth>> bridges) => true;
        // Bridge lengths and connector thickness measured on a merged mesh (geometry kernel): none here.
        public static List<BridgeWithLength> CalculateBridgeLengthsOnMergedMesh(ToothPart mergedMesh) => new List<BridgeWithLength>();

        public static void CalculateConnectorThicknessOfMergedpart(ToothPart mergedMesh)
        {
        }

        // The teeth joined to the given ones whose bridge has a unit count constraint; the host's constraint table is absent: none.
        public static List<Tooth> FindTeethWithBridgeUnitConstraintsConnectedTo(List<Tooth> teeth) => new List<Tooth>();
    }
}
