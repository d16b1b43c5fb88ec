// Stand-in for the CAD host's DentalData.DentalProjectFileWriter: writes the files of a dental project; no file is written here.
using DentalHelperLib;

namespace DentalData
{
    public static class DentalProjectFileWriter
    {
        public class MeshFileWriteException : Exception
        {
            public MeshFileWriteException(string message, string fileName)
                : base(message)
            {
                FileName = fileName;
            }

            public string FileName { get; }
        }

        public class FileAlreadyExistsAndShallNotBeOverwrittenException : Exception
        {
            public FileAlreadyExistsAndShallNotBeOverwrittenException(string message, string fileName)
                : base(message)
            {
                FileName = fileName;
            }

            public string FileName { get; }
        }

        // The file name of the saved repaired scan; null, as nothing is saved here.
        public static Task<string> SaveRepairedSingleToothScan(Jaw jaw, Tooth tooth, ToothPart partBeforeRepair, ToothPart repairedPart, bool partWasAlreadyRepaired, bool evenIfOriginalScanDoesNotExist, bool alwaysIntoProjectDir, AsyncAwaitHelper asyncAwaitHelper, string reason)
        {
            return Task.FromResult<string>(null);
        }
    }
}
