// Stand-in for the CAD host's DentalHelperLib.TimeStatisticsManager (time statistics of a processor's operations; none kept here).
namespace DentalHelperLib
{
    public class TimeStatisticsManager
    {
        public void StartOtherOperations()
        {
        }
    }
}
