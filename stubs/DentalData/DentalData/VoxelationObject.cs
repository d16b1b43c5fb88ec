// Stand-in for the CAD host's DentalData.VoxelationObject, a voxel volume in a viewer: here only its density references.
using DentalBaseDotNet;

namespace DentalData
{
    public class VoxelationObject : ViewerObject
    {
        public enum density_t
        {
            Bone,
            Implant
        }

        private readonly Dictionary<density_t, float> densityReferenceValues = new();

        // The reference density of the kind; null while none is set.
        public float? GetDensityReferenceValue(density_t kind) => densityReferenceValues.TryGetValue(kind, out float v) ? v : null;

        public void SetDensityReferenceValue(density_t kind, float value) => densityReferenceValues[kind] = value;
    }
}
