// Stand-in for the CAD host's DentalHelperLib.ColorParameter: a System.Drawing.Color parameter of a render effect.
namespace DentalHelperLib
{
    public class ColorParameter
    {
        public string ShortName { get; set; }

        public System.Drawing.Color TypedValue { get; set; }
    }
}
