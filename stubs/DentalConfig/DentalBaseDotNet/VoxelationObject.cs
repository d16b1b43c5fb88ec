// Stand-in for the CAD host's DentalBaseDotNet.VoxelationObject: the visualization modes and density references of a voxel volume in a viewer (no volume rendering).
namespace DentalBaseDotNet
{
    public class VoxelationObject : ViewerObject
    {
        public enum VisualizationMode
        {
            ISO,
            ISO_OUTER,
            XRAY,
            MEDIA,
            MEDIA_CUSTOM,
            SOLID,
            SOLID_FALSECOLOR,
            SolidCritical,
            PanoramicRegistration,
        }

        public enum density_t
        {
            Tissue,
            Bone,
            Tooth,
            Implant,
        }

        private readonly Dictionary<density_t, float> densityReferenceValues = new();

        // Only references set by a caller are known (no voxels are loaded to measure one).
        public float? GetDensityReferenceValue(density_t kind) => densityReferenceValues.TryGetValue(kind, out float v) ? v : null;

        public void SetDensityReferenceValue(density_t kind, float value) => densityReferenceValues[kind] = value;

        // The stand-in builds no gradient maps, so no mode asks for one.
        public static bool VisualizationModeRequiresGradientMap(VisualizationMode mode) => false;
    }
}
