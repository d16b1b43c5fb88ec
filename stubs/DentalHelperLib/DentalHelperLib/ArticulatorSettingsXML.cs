// Stand-in for the CAD host's ArticulatorSettingsXML: the articulators of the library's articulator settings file.
namespace DentalHelperLib
{
    public class ArticulatorSettingsXML
    {
        public class Articulator
        {
            public string FolderName { get; set; }

            public string DisplayInformation { get; set; }
        }

        // The articulator of the settings file with the folder name as key; the stand-in reads no settings file, so none.
        public Articulator GetArticulatorByKey(string key) => null;
    }
}
