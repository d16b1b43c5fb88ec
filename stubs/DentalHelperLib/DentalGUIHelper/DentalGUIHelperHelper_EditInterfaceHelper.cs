// Stand-in for the CAD host's DentalGUIHelper.DentalGUIHelperHelper_EditInterfaceHelper: reads a saved edit interface back
// from a processor's save file.
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalGUIHelper
{
    public static class DentalGUIHelperHelper_EditInterfaceHelper
    {
        // The host decodes the document from the zip file; without a save file there is nothing to decode.
        public static DirectionEditInterface DecodeEditInterface(string zipFile, string document, Scene scene)
        {
            if (string.IsNullOrEmpty(zipFile) || !System.IO.File.Exists(zipFile))
                throw new SolverenException(LogChannels.DP, "No saved edit interface " + document + " in " + zipFile);
            throw new SolverenException(LogChannels.DP, "The edit interface " + document + " cannot be decoded here.");
        }
    }
}
