// Stand-in for the CAD host's usage statistics (welnodor.Maintenance.SolverenAppInfo): counts are kept in memory.
using System.Collections.Concurrent;

namespace welnodor.Maintenance
{
    public static class SolverenAppInfo
    {
        public static ConcurrentDictionary<string, long> UsageCounts { get; } = new ConcurrentDictionary<string, long>();

        public static void StatisticsLogUsage(string key) => StatisticsLogUsageWithCount(key, 1);

        public static void StatisticsLogUsageWithCount(string key, uint count) => UsageCounts.AddOrUpdate(key, count, (_, c) => c + count);
    }
}
