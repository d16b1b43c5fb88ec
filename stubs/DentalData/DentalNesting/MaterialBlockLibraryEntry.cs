// Stand-in for the CAD host's DentalNesting.MaterialBlockLibraryEntry, one material block of the library.
using System.Collections.Generic;
using DentalBaseDotNet;

namespace DentalNesting
{
    public class MaterialBlockLibraryEntry
    {
        // The nesting blanks are loaded into when they are read outside a nesting.
        public static Nesting tempNesting { get; set; } = new Nesting();

        // Drops the temporary nesting blanks were read into outside a nesting.
        public static void clearTempViewersAndTempNestings() => tempNesting = new Nesting();

        public List<NestingQueueEntry> NestingEntries { get; set; } = new List<NestingQueueEntry>();

        public List<string> SaveFileNames { get; set; } = new List<string>();

        public bool ContainsNestingEntry(NestingQueueEntry entry, bool ignoreGUIdsAndOnlyLookAtFileName) => NestingEntries.Contains(entry);

        public bool ContainsSaveFileName(string fileName) => SaveFileNames.Contains(fileName);

        // No renderer: no thumbnail is made, so no position on it exists.
        public static System.Windows.Point EstimatePositionInMaterialBlockThumbNail(bool withMachineRotation, string materialDescriptor, string materialBlockSlotID, Vec3 location, Vec3 centerOfMaterialBlock, int width, int height)
        {
            return new System.Windows.Point(double.NaN, double.NaN);
        }

        public static string CreateThumbnail(bool withMarkers, bool withMachineRotation, string fileName, bool overwrite) => null;

        public static System.Windows.Media.ImageSource LoadThumbnail(string thumbnailFileName) => null;
        public string FullPath { get; set; }

        public string MaterialDescriptor { get; set; }

        public string MaterialType { get; set; }

        // The names of the construction materials the block may be used for; null allows every material.
        public List<string> AllowedConstructionMaterialNames { get; set; }

        public bool IsConstructionMaterialAllowed(DentalData.ConstructionMaterial material) => AllowedConstructionMaterialNames == null || AllowedConstructionMaterialNames.Contains(material.Name);


        public string MaterialBlockID { get; set; }


        public string DisplayBlockNameShort { get; set; }

        public MachineDescriptor MachineDescriptorOnWrite { get; set; }

        public List<string> CNCFileNames { get; set; } = new List<string>();

        public double Height { get; set; } = double.NaN;

        public double ScaleFactor { get; set; } = 1;

        public System.DateTime MaterialFileDateUTC { get; set; }

        public List<string> NestingQueueFileNames { get; set; } = new List<string>();

        public List<string> SaveFileNamesOfParts { get; set; } = new List<string>();

        public bool IsMarkedAsDone { get; set; }

        public bool IsMarkedAsLegacy { get; set; }

        public bool IsPrototype { get; set; }

        public MaterialBlockTypeDescriptor MaterialDescriptorInstance { get; set; }
    }
}
