// Stand-in for the CAD host's DentalHelperLib.DentalApps: the applications of the suite (for their customized screens).
namespace DentalHelperLib
{
    public enum DentalApps
    {
        Nesting,
    }
}
