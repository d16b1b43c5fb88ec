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
    }
}
