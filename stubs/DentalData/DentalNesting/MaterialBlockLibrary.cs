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
    }
}
