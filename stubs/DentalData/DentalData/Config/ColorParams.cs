// Stand-in for the CAD host's DentalData.Config.ColorParams: the render material of each named object kind.
using DentalBaseDotNet;

namespace DentalData.Config
{
    public static class ColorParams
    {
        public static Dictionary<string, RenderMaterial> Materials { get; } = new Dictionary<string, RenderMaterial>();

        public static RenderMaterial GetRenderMaterial(string name)
        {
            if (!Materials.TryGetValue(name, out var material))
                Materials[name] = material = new RenderMaterial();
            return material;
        }
    }
}
