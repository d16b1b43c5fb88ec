// Stand-in for the CAD host's DentalHelperLib.MultiFileHandler: saving of production files. No file writer here: nothing is saved.
namespace DentalHelperLib;

public static class MultiFileHandler
{
    public static bool SaveProductionToothModelsToAbsoluteFilePath() => false;
}
