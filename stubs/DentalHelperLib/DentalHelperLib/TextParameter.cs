// Stand-in for the CAD host's DentalHelperLib.TextParameter: a string parameter of a render effect.
namespace DentalHelperLib
{
    public class TextParameter
    {
        public string ShortName { get; set; }

        public string TypedValue { get; set; }
    }
}
