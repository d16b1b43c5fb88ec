/*
 * Checks that a stabilizer library item built from a preview image path points at the mesh beside
 * that image. Its name is the mesh path relative to the library folder. Only path strings are
 * compared, and no files are created.
 */
using System.IO;
using DentalProcessorControls.NestingControls;

namespace DentalProcessorControls.Tests
{
    public class StabilizerLibraryTests
    {
        [Fact]
        public void LibraryEntryLoadsTheMeshItsPreviewImageShows()
        {
            string libDir = Path.Combine(Path.GetTempPath(), "StabilizerLib");
            string preview = Path.Combine(libDir, "Molar", "Bar.stl.png");

            var item = new LibraryItem(libDir, preview, "Stabilizer");

            Assert.Equal(Path.Combine(libDir, "Molar", "Bar.stl"), item.StabilizerFileName);
            Assert.Equal(Path.Combine("Molar", "Bar.stl"), item.Name);
        }
    }
}
