// Stand-in for the CAD host's DentalProcessors.DefinePlaneInSpaceInformation: how a plane was placed with the plane tool;
// its text form is the host's (no plane is placed here).
namespace DentalProcessors
{
    public class DefinePlaneInSpaceInformation
    {
        public string ToNativeString() => string.Empty;
    }
}
