// Stand-in for the CAD host's DentalHelperLib.SmileDesignInterface: the smile design view as the host sees it.
namespace DentalHelperLib
{
    public interface SmileDesignInterface
    {
    }
}
