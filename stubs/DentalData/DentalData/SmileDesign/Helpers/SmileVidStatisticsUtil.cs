// Stand-in for the host's usage statistics of the smile video feature; counts each usage under one keyword.
using welnodor.Maintenance;

namespace DentalData.SmileDesign.Helpers
{
    public static class SmileVidStatisticsUtil
    {
        public static void StatisticLogsUsage(string usage, string origin) => SolverenAppInfo.StatisticsLogUsage($"SmileVid.{origin}.{usage}");

        public static void StatisticLogsUsage(string usage) => SolverenAppInfo.StatisticsLogUsage($"SmileVid.{usage}");
    }
}
