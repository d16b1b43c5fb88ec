// Stand-in for the CAD host's DentalHelperLib.IntParameter: a int parameter of a render effect.
namespace DentalHelperLib
{
    public class IntParameter
    {
        public string ShortName { get; set; }

        public int TypedValue { get; set; }
    }
}
