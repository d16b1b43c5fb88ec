// Stand-in for the CAD host's DentalData.ProstheticToothSet: a set of prosthetic teeth of a tooth library, with the host's
// cache of the installed libraries (nothing is installed here, so the cache holds what a caller puts in it).
using DentalBaseDotNet;

namespace DentalData
{
    public class ProstheticToothSet
    {
        public class PosteriorSet : ProstheticToothSet
        {
            public override int[] DefaultToothNumbers => new[] { 14, 15, 16, 17, 24, 25, 26, 27, 34, 35, 36, 37, 44, 45, 46, 47 };
        }

        public class AnteriorUpperSet : ProstheticToothSet
        {
            public override int[] DefaultToothNumbers => new[] { 11, 12, 13, 21, 22, 23 };
        }

        public class AnteriorLowerSet : ProstheticToothSet
        {
            public override int[] DefaultToothNumbers => new[] { 31, 32, 33, 41, 42, 43 };
        }

        public string Name { get; set; }

        public string Identifier { get; set; }

        public virtual int[] DefaultToothNumbers => new int[0];

        public ProstheticToothScalingMode ScalingMode { get; set; }

        public List<string> CategoriesForGrouping { get; set; } = new List<string>();

        // Set by the locked-status refresh; null until it ran.
        public bool? IsToothLibraryLocked { get; set; }

        public static List<ProstheticToothSet> CachedToothSets { get; } = new List<ProstheticToothSet>();

        public static Func<ProstheticToothSet, bool?> RefreshToothLibraryLockedStatusDelegate { get; set; }

        // The host's wait for its DRM certificate cache; null when there is nothing to wait for.
        public static Action ProstheticToothWaitParseFolderIntoDRMCertCacheTaskToWaitForBeforeAccessingDRM { get; set; }

        public static ProstheticToothScalingMode ProstheticToothScalingModeIfUnknown => ProstheticToothScalingMode.Undefined;

        // Reading the library folders is the host's; the cache keeps what it holds.
        public static void UpdateLibraryCache(string folder = null, bool forceReload = false, AsyncOperationWatchDog watchDog = null)
        {
        }

        public static void ClearLibraryCache()
        {
            CachedToothSets.Clear();
        }

        public static void RefreshToothLibraryLockedStatus()
        {
            foreach (ProstheticToothSet set in CachedToothSets)
                set.IsToothLibraryLocked = RefreshToothLibraryLockedStatusDelegate?.Invoke(set);
        }

        public static ProstheticToothSet GetToothSetByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return null;
            return CachedToothSets.FirstOrDefault(s => s.Identifier == identifier || s.Name == identifier);
        }

        public static ProstheticToothScalingMode GetDefaultScalingModeForProstheticToothFromSettings() => ProstheticToothScalingMode.NotScalable;

        // The host compares the placed teeth with their library models; nothing is compared here.
        public static void CheckOrFixWrongToothScaling(List<Tooth> teeth)
        {
        }
    }
}
