// Stand-in for the CAD host's DentalHelperLib.IOnPartAddedOrRemoved: marks controls the host tells of parts added to or removed from the scene.
namespace DentalHelperLib
{
    public interface IOnPartAddedOrRemoved
    {
    }
}
