// Stand-in for the CAD host's DentalProcessors.BridgeModelsProcessor: places library tooth models of a bridge between two static points.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class BridgeModelsProcessor : IProcessor
    {
        // The tooth model the processor placed for each tooth (set by the host's placement).
        public Dictionary<Tooth, ToothPart> BridgeToothModels { get; } = new Dictionary<Tooth, ToothPart>();

        public bool IsDicomObjectClicked { get; set; }

        public ToothPart GetBridgeToothModel(Tooth tooth) => BridgeToothModels.GetValueOrDefault(tooth);

        // The processor's meta data on a model: its stored static point.
        public bool HasToothModelSpecificMetaData(ToothPart toothPart) => toothPart?.GetMeshData_Point("StaticPoint01", true) != null;

        // The contact point is found on the host's mesh; there is no mesh here, so none is known.
        public Vec3 GetContactPoint(ToothDir direction, ToothPart toothPart) => Vec3.NaN;
    }
}
