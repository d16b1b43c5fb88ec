// Stand-in for the CAD host's DentalHelperLib.TreatmentImagesFileWriter, which writes and resolves treatment image set files.
using System.IO;

namespace DentalHelperLib
{
    public static class TreatmentImagesFileWriter
    {
        // The full path of an image named in a treatment image set: as given when it exists, else the file of that name in the
        // set's folder, else null.
        public static string GetFullImage2DFileNamePathIfExistsOrNull(string filename, string dir)
        {
            if (File.Exists(filename))
                return Path.GetFullPath(filename);
            string inDir = Path.Combine(dir, Path.GetFileName(filename));
            return File.Exists(inDir) ? inDir : null;
        }
    }
}
