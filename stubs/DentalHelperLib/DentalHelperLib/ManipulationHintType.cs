// Stand-in for the CAD host's DentalHelperLib.ManipulationHintType: which manipulation hint a planning view shows.
namespace DentalHelperLib
{
    public enum ManipulationHintType
    {
        None
    }
}
