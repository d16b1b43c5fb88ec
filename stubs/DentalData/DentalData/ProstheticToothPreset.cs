// Stand-in for the CAD host's DentalData.ProstheticToothPreset: a stored choice of tooth sets for a whole denture, with the
// host's cache of the installed presets (nothing is installed here, so the cache holds what a caller puts in it).
using DentalBaseDotNet;

namespace DentalData
{
    public class ProstheticToothPreset
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public ProstheticToothScalingMode ScalingMode { get; set; }

        public List<string> CategoriesForGrouping { get; set; } = new List<string>();

        // Rendering the preview image is the host's; none is made here.
        public void GeneratePreview()
        {
        }

        public static List<ProstheticToothPreset> CachedPresets { get; } = new List<ProstheticToothPreset>();

        // Reading the preset folders is the host's; the cache keeps what it holds.
        public static void UpdateLibraryCache(string folder = null, string toothLibraryFolder = null, bool forceReload = false, AsyncOperationWatchDog watchDog = null)
        {
        }

        public static void ClearLibraryCache()
        {
            CachedPresets.Clear();
        }
    }
}
