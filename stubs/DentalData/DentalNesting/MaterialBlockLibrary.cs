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
        public List<MaterialBlockLibraryEntry> Entries { get; } = new List<MaterialBlockLibraryEntry>();

        public MaterialBlockLibraryEntry FindEntryByFullPath(string fullPath) => Entries.Find(e => Nesting.ArePathsEqual(e.FullPath, fullPath));

        // The host builds the blank from the entry's prototype file on the nesting; there are no prototypes here, so no block.
        public static MaterialBlock CreateBlockFromPrototypeOnTemporaryNesting(Nesting nesting, MachineDescriptor machine, MaterialBlockLibraryEntry entry, string autoSaveFileName, string autoSaveLongExtension,
            object arg5, double scaleFactor, MaterialBlockSlot slot, string colorName, object arg9, object arg10, int arg11, object arg12, object arg13, NestingScaleFactorDisplayType scaleFactorDisplayType) => null;
    }
}
