// Stand-in for the CAD host's DentalData.ProstheticToothSet: a set of prosthetic teeth of a tooth library, with the host's
// cache of the installed libraries (nothing is installed here, so the cache holds what a caller puts in it).
using DentalBaseDotNet;

namespace DentalData
{
    public class ProstheticToothSet
    {
        public class PosteriorSet : ProstheticToothSet
        {
            public const string DefaultFilename = "PosteriorSet.xml";
            public override int[] DefaultToothNumbers => new[] { 14, 15, 16, 17, 24, 25, 26, 27, 34, 35, 36, 37, 44, 45, 46, 47 };
            public double Distance3436 { get; set; } = double.NaN;
            public double Distance4446 { get; set; } = double.NaN;
            public CPlane FinalSetupPlaneLeft { get; set; } = CPlane.NaN;
            public CPlane FinalSetupPlaneRight { get; set; } = CPlane.NaN;
        }

        public class AnteriorUpperSet : ProstheticToothSet
        {
            public override int[] DefaultToothNumbers => new[] { 11, 12, 13, 21, 22, 23 };
            public double Distance1323 { get; set; } = double.NaN;
        }

        public class AnteriorLowerSet : ProstheticToothSet
        {
            public override int[] DefaultToothNumbers => new[] { 31, 32, 33, 41, 42, 43 };
        }

        // One tooth of the set: its place in the setup and, for nesting, its blank holder alignment; teeth with the same number are equal.
        public class Tooth
        {
            public Tooth() { }
            public Tooth(int number) => Number = number;

            public int Number { get; set; }
            public Vec3 Position { get; set; }
            public Vec3 AxisOcclusal { get; set; }
            public Vec3 AxisMesial { get; set; }
            public Matrix4? BlankHolderAlignmentMatrix { get; set; }
            public bool BlankHolderAlignmentMatrixSpecified => BlankHolderAlignmentMatrix.HasValue;
            public string BlankHolderIdentifier { get; set; }
            public bool BlankHolderIdentifierSpecified => !string.IsNullOrEmpty(BlankHolderIdentifier);
            public int? BlankHolderSlotId { get; set; }
            public bool BlankHolderSlotIdSpecified => BlankHolderSlotId.HasValue;

            public override bool Equals(object obj) => obj is Tooth t && t.Number == Number;
            public override int GetHashCode() => Number;
        }

        public enum AvailabilityRestrictionType
        {
            None,
            Restricted,
        }

        // The set types the editor offers, in the order of its type combo box.
        public static List<Type> Types { get; } = new List<Type> { typeof(PosteriorSet), typeof(AnteriorUpperSet), typeof(AnteriorLowerSet) };

        // The prosthetic tooth library folder of the installation; the host sets it from its library directory.
        public static string LibraryFullDirectoryName { get; set; } = string.Empty;

        public string FileName { get; set; }
        public string Supplier { get; set; }
        public string Series { get; set; }
        public string HeadShape { get; set; }
        public string UniqueIdentifier { get; set; }
        public string Version { get; set; }
        public List<string> CompatibleWith { get; set; } = new List<string>();
        public List<Tooth> Teeth { get; set; } = new List<Tooth>();
        public bool? TeethRequireMachining { get; set; }
        public CPlane OcclusalPlane { get; set; } = CPlane.NaN;
        public bool OcclusalPlaneSpecified => OcclusalPlane.IsValid;
        public int? FreeformMode { get; set; }
        public int? FreeformModeSingleArch { get; set; }
        public int? AvailabilityRestriction { get; set; }
        public MinMaxDoubleNullable? ProstheticToothScalingMinMaxInitialScaleFactor { get; set; }
        public double? ToothPocketOffsetMinimum { get; set; }
        public bool IsUpper => DefaultToothNumbers.Any(n => DentalData.Tooth.IsUpperNumber(n) == true);
        public bool IsLower => DefaultToothNumbers.Any(n => DentalData.Tooth.IsUpperNumber(n) == false);

        // Writing the set file is the host's (its library file format).
        public void SaveToFile(string fileName) => FileName = fileName;

        // Reading a set file is the host's: the set is the one of that file in the cache.
        public static ProstheticToothSet LoadFromFile(string fileName) =>
            CachedToothSets.FirstOrDefault(s => string.Equals(s.FileName, fileName, StringComparison.OrdinalIgnoreCase));

        // The sets found in the folder (the cache when null), those sharing an identifier included.
        public static List<ProstheticToothSet> GetAllToothSetsIncludingDuplicates(string folder) =>
            CachedToothSets.Where(s => folder == null || (s.FileName ?? string.Empty).StartsWith(folder, StringComparison.OrdinalIgnoreCase)).ToList();

        // The sets of the folder whose unique identifier another set of it uses too.
        public static List<ProstheticToothSet> GetDuplicateToothSets(string folder) =>
            GetAllToothSetsIncludingDuplicates(folder).Where(s => !string.IsNullOrEmpty(s.UniqueIdentifier)).GroupBy(s => s.UniqueIdentifier).Where(g => g.Count() > 1).SelectMany(g => g).ToList();

        public string Name { get; set; }

        public string Identifier { get; set; }

        public virtual int[] DefaultToothNumbers => new int[0];

        public int? ScalingMode { get; set; }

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

        // The host compares the placed teeth with their library models; nothing is compared here, so no tooth is wrong.
        public static List<DentalData.Tooth> CheckOrFixWrongToothScaling(List<DentalData.Tooth> teeth)
        {
            return new List<DentalData.Tooth>();
        }
        // Whether the part's shape must stay that of its library tooth; unknown (null) without the host's library.
        public static bool? RequireEnforceShapeToProstheticToothLibraryModel(ToothPart part) => null;

        // Whether the teeth follow the duplicate denture workflow; unknown (null) here.
        public static bool? UseDuplicateDentureToothWorkflow(List<DentalData.Tooth> teeth) => null;
    }
}
