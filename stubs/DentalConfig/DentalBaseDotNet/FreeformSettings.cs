// Stand-in for the CAD host's DentalBaseDotNet.FreeformSettings: the brush the viewer paints or deforms meshes with.
namespace DentalBaseDotNet
{
    public class FreeformSettings
    {
        public WeightFunction wfnc { get; set; }

        public FreeformType type { get; set; }

        public int TextureId { get; set; } = -1;

        public FreeformBrushType brushType { get; set; }

        public int DeformationWeightBrushLevelCount { get; set; }

        public static FreeformSettings GetDefaultSettings()
        {
            return new FreeformSettings();
        }
    }
}
