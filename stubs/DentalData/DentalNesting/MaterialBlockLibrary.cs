// Stand-in for the CAD host's DentalNesting.MaterialBlockLibrary, the library of material blocks in a folder.
namespace DentalNesting
{
    public class MaterialBlockLibrary : System.IDisposable
    {
        public MaterialBlockLibrary(string dir, bool loadAsync, bool readOnly, System.ComponentModel.RunWorkerCompletedEventHandler onLoaded, bool createPrototypes)
        {
            Dir = dir;
        }

        public string Dir { get; }

        // Creates the prototype blanks of a folder; the host's blank files are not here.
        public static void CreatePrototypes(string prototypeDir, bool overwrite, DentalBaseDotNet.AsyncOperationWatchDog watchDog, bool showProgress)
        {
        }

        // Creates a blank from a blank file; without the host's blank files no blank is created.
        public static bool? HandleNestingMaterialBlockCreateBlankFromFile(string fname, MaterialBlockLibrary materialBlockLibraryIfExists, bool? autoDeleteFileOnSuccess, bool? autoDeleteFilesIfBlankAlreadyExists) => false;

        // The blanks created from the blank files of the library folder: none here.
        public List<string> HandleNestingMaterialBlockCreateBlankFromFilesInMaterialBlockLibraryDir() => new List<string>();

        public void Dispose()
        {
        }

        // The host builds the blank from the entry's prototype file on the nesting; there are no prototypes here, so no block.
        public static MaterialBlock CreateBlockFromPrototypeOnTemporaryNesting(Nesting nesting, MachineDescriptor machine, MaterialBlockLibraryEntry entry, string autoSaveFileName, string autoSaveLongExtension,
            object arg5, double scaleFactor, MaterialBlockSlot slot, string colorName, object arg9, object arg10, int arg11, object arg12, object arg13, NestingScaleFactorDisplayType scaleFactorDisplayType) => null;

        public static List<string> SupportedFileExtensionsLowerCase { get; } = new List<string>();

        public System.Collections.ObjectModel.ObservableCollection<MaterialBlockLibraryEntry> MaterialEntries { get; } = new System.Collections.ObjectModel.ObservableCollection<MaterialBlockLibraryEntry>();

        public System.Collections.ObjectModel.ObservableCollection<MaterialBlockLibraryEntry> Entries => MaterialEntries;

        public bool IsLoadingAsync { get; set; }

        public void WaitLoadingAsyncToFinishIfRunning() { }

        public MaterialBlockLibraryEntry FindEntryByFullPath(string fullPath) => MaterialEntries.FirstOrDefault(e => Nesting.ArePathsEqual(e.FullPath, fullPath));

        public List<MaterialBlockLibraryEntry> FindEntriesByMaterialBlockID(string materialBlockID) => MaterialEntries.Where(e => e.MaterialBlockID == materialBlockID).ToList();

        public MaterialBlockLibraryEntry GetLatestBlockByMaterialBlockID(string materialBlockID) => MaterialEntries.Where(e => e.MaterialBlockID == materialBlockID).OrderByDescending(e => e.MaterialFileDateUTC).FirstOrDefault();

        // The status of a queue entry: nested when a blank of the library holds it, else scanned.
        public KeyValuePair<NestingQueueEntryStatus, object> NestingQueueEntryStatusQuery(NestingQueueEntry entry)
        {
            var holder = MaterialEntries.FirstOrDefault(e => e.ContainsNestingEntry(entry, false));
            return new KeyValuePair<NestingQueueEntryStatus, object>(holder == null ? NestingQueueEntryStatus.Scanned : NestingQueueEntryStatus.Nested, holder);
        }

        // A new blank of the type in the library folder (the host writes its file); the entry made.
        public MaterialBlockLibraryEntry CreateMaterialBlock(MaterialBlockTypeDescriptor type, string lotNr, double scaleFactor, string color, string holderName)
        {
            var entry = new MaterialBlockLibraryEntry { MaterialDescriptor = type.MaterialDescriptor, MaterialBlockID = lotNr, ScaleFactor = scaleFactor, Height = type.Height, MaterialFileDateUTC = System.DateTime.UtcNow };
            entry.FullPath = System.IO.Path.Combine(Dir ?? "", (lotNr ?? type.MaterialDescriptor) + ".dentalnesting");
            MaterialEntries.Add(entry);
            return entry;
        }

        // The host marks the blanks whose production has finished; none are known here.
        public void AutoProcessProducedBlocks() { }
    }
}
