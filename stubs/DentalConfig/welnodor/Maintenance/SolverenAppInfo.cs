// Stand-in for the CAD host's usage statistics (welnodor.Maintenance.SolverenAppInfo): counts each logged keyword in memory.
namespace welnodor.Maintenance
{
    public static class SolverenAppInfo
    {
        public static Dictionary<string, int> UsageCounts { get; } = new Dictionary<string, int>();

        // The stored answer to a software EULA, by the hash of the user and text (the host keeps them in the registry).
        public static Dictionary<string, int> SoftwareEULAInformationMessageBoxPresented { get; } = new Dictionary<string, int>();

        public static int? GetSoftwareEULAInformationMessageBoxPresented(string user, string hash)
        {
            return SoftwareEULAInformationMessageBoxPresented.TryGetValue(hash, out int state) ? state : null;
        }

        public static void SetSoftwareEULAInformationMessageBoxPresented(string user, int? state, string hash)
        {
            if (state.HasValue)
                SoftwareEULAInformationMessageBoxPresented[hash] = state.Value;
            else
                SoftwareEULAInformationMessageBoxPresented.Remove(hash);
        }

        public static void StatisticsLogUsage(string keyword) => StatisticsLogUsageWithCount(keyword, 1);

        public static void StatisticsLogUsageWithCount(string keyword, uint count)
        {
            lock (UsageCounts)
                UsageCounts[keyword] = UsageCounts.GetValueOrDefault(keyword) + (int)count;
        }

        // The stored answer under the hash alone (the hash already holds the user); 0 when none is stored.
        public static int GetSoftwareEULAInformationMessageBoxPresented(string hash) => GetSoftwareEULAInformationMessageBoxPresented(null, hash) ?? 0;

        public static void SetSoftwareEULAInformationMessageBoxPresented(string hash, int newState) => SetSoftwareEULAInformationMessageBoxPresented(null, newState, hash);
    }
}
