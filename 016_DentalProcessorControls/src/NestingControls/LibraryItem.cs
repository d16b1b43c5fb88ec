using System.IO;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// One entry of the stabilizer library (no file declares it; written from StabilizerLibraryControl, its only user):
    /// a preview image below the library folder and the stabilizer mesh it shows, whose file name is the image's without
    /// the ".png" (e.g. "Molar\Bar.stl.png" shows "Molar\Bar.stl").
    /// </summary>
    public class LibraryItem
    {
        public LibraryItem(string libDir, string previewImageFileName, string title)
        {
            Title = title;
            PreviewImageFileName = previewImageFileName;
            StabilizerFileName = Path.ChangeExtension(previewImageFileName, null);
            Name = Path.GetRelativePath(libDir, StabilizerFileName);
        }

        public string Title { get; }

        public string PreviewImageFileName { get; }

        public string StabilizerFileName { get; }

        /// <summary>The stabilizer's path relative to the library folder.</summary>
        public string Name { get; }

        public override string ToString() => Title + " " + Name;
    }
}
