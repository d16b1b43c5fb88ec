// Stand-in for the CAD host's RenderEffectSettings.RenderEffectSettings: the parameters of a render effect file.
namespace RenderEffectSettings
{
    public class RenderEffectSettings
    {
        public string RenderEffectName { get; set; }

        public List<DentalHelperLib.ColorParameter> ColorParameters { get; } = new List<DentalHelperLib.ColorParameter>();
        public List<DentalHelperLib.DoubleParameter> DoubleParameters { get; } = new List<DentalHelperLib.DoubleParameter>();
        public List<DentalHelperLib.IntParameter> IntParameters { get; } = new List<DentalHelperLib.IntParameter>();
        public List<DentalHelperLib.TextParameter> TextParameters { get; } = new List<DentalHelperLib.TextParameter>();
        public List<DentalHelperLib.Vec3Parameter> Vec3Parameters { get; } = new List<DentalHelperLib.Vec3Parameter>();
        public List<DentalHelperLib.Vec4Parameter> Vec4Parameters { get; } = new List<DentalHelperLib.Vec4Parameter>();

        // The effect file format is the host's; the stand-in reads none.
        public static RenderEffectSettings Load(string fileName)
        {
            return null;
        }
    }
}
