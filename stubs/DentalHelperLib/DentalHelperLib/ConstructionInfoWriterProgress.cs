// Stand-in for the CAD host's DentalHelperLib.ConstructionInfoWriterProgress: writes parts for the construction info export.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public static class ConstructionInfoWriterProgress
    {
        // Saves the part again to its production file.
        public static RetVal ResaveToothPart(ToothPart part) => part.SaveToFileForProduction(part.SaveFileName);
    }
}
