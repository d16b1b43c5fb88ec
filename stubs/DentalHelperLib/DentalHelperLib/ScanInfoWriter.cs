// Stand-in for the CAD host's DentalHelperLib.ScanInfoWriter: writes the jaw's scan info file (one line per scan part file).
using System.IO;
using DentalData;

namespace DentalHelperLib;

public static class ScanInfoWriter
{
    // Saves the tooth models into the project directory; writing meshes is the host's, so none is saved.
    public static bool SaveToothModelsAutomaticallyToProjectDirIfPossible(Jaw jaw, List<ToothPart> parts, bool showMessages, ref bool cancel) => false;

    public static bool ExportScanInfo(Jaw jaw)
    {
        if (string.IsNullOrEmpty(jaw?.ScanInfoFile)) return false;
        File.WriteAllLines(jaw.ScanInfoFile, jaw.AllPartsOfType(ToothPartTypeCollection.ScanData).Select(p => p.FileName ?? string.Empty));
        return true;
    }
    // Writing tooth models to the project folder is the host's; nothing is saved here.
    public static bool SaveToothModelsAutomaticallyToProjectDirIfPossible(Jaw jaw, List<ToothPart> parts, bool showErrors, string folder, string postfix, bool? askUserToOverwrite, string fileNamePrefix, System.Windows.Window owner, ref bool cancel) => false;
}
