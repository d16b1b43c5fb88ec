// Stand-in for the CAD host's DentalHelperLib.IAsyncAwaitHelper: sets up the synchronization context for awaited calls (no member is used here).
namespace DentalHelperLib
{
    public interface IAsyncAwaitHelper
    {
    }
}
