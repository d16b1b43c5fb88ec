// Stand-in for the CAD host's usage statistics (welnodor.Maintenance.SolverenAppInfo): counts each logged keyword in memory.
namespace welnodor.Maintenance
{
    public static class SolverenAppInfo
    {
        public static Dictionary<string, int> UsageCounts { get; } = new Dictionary<string, int>();

        public static void StatisticsLogUsage(string keyword) => StatisticsLogUsageWithCount(keyword, 1);

        public static void StatisticsLogUsageWithCount(string keyword, uint count)
        {
            lock (UsageCounts)
                UsageCounts[keyword] = UsageCounts.GetValueOrDefault(keyword) + (int)count;
        }
    }
}
