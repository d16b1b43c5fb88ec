// Stand-in for the CAD host's DentalBaseDotNet.VoxelationObject: the visualization modes and density references of a voxel volume (no volume rendering).
namespace DentalBaseDotNet
{
    public class VoxelationObject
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
        }

        public enum density_t
        {
            Tissue,
            Bone,
            Tooth,
        }

        // The stand-in builds no gradient maps, so no mode asks for one.
        public static bool VisualizationModeRequiresGradientMap(VisualizationMode mode) => false;
    }
}
