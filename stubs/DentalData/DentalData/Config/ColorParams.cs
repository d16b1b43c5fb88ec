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

        public static Dictionary<string, System.Drawing.Color> Colors { get; } = new Dictionary<string, System.Drawing.Color>();

        public static System.Drawing.Color GetColor(string name) => Colors.GetValueOrDefault(name);

        public static RenderMaterial GetFreeformRenderMaterial(ToothPartType type) => GetRenderMaterial("Freeform." + type);
    }
}
