// Stand-in for the CAD host's RenderEffectSettings.RenderEffectSettings: the parameters of a render effect file.
namespace RenderEffectSettings
{
    public class RenderEffectSettings
    {
        public string RenderEffectName { get; set; }

        public List<ColorParameter> ColorParameters { get; } = new List<ColorParameter>();

        // The effect file format is the host's; the stand-in reads none.
        public static RenderEffectSettings Load(string fileName)
        {
            return null;
        }

        public class ColorParameter
        {
            public string ShortName { get; set; }

            public System.Drawing.Color TypedValue { get; set; }
        }
    }
}
