// Stand-in for the CAD host's DentalServices.Orthodontics.OrthoServiceImageName: the names of the ortho service's report
// images for a lower jaw (with gum on both sides).
namespace DentalServices.Orthodontics
{
    public class OrthoServiceImageName
    {
        public OrthoServiceImageName(bool hasOrthoLowerJaw, bool hasLowerJawGumBoth)
        {
            HasOrthoLowerJaw = hasOrthoLowerJaw;
            HasLowerJawGumBoth = hasLowerJawGumBoth;
        }

        public bool HasOrthoLowerJaw { get; }

        public bool HasLowerJawGumBoth { get; }
    }
}
