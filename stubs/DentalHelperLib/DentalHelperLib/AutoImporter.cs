// Stand-in for the CAD host's DentalHelperLib.AutoImporter: imports files that arrive for the project.
namespace DentalHelperLib
{
    public class AutoImporter
    {
        // A file the importer found for the project, with the part type it is imported as.
        public class FoundFileInfo
        {
            public DentalData.ToothPartType PartType { get; set; }
        }
        // Whether a file the importer found can be imported as a part of the type for any of the teeth; the importer's found files
        // are the host's, none is found here.
        public static bool? ToothPartCanBeImportedForToothAny(List<DentalData.Tooth> teeth, DentalData.ToothPartType partType) => false;
    }
}
