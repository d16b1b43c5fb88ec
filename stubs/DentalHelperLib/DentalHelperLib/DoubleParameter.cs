// Stand-in for the CAD host's DentalHelperLib.DoubleParameter: a double parameter of a render effect.
namespace DentalHelperLib
{
    public class DoubleParameter
    {
        public string ShortName { get; set; }

        public double TypedValue { get; set; }
    }
}
