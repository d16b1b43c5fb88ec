// Stand-in for the CAD host's DentalHelperLib.SaveSceneResultIsOkConverter: whether a save result lets the work go on.
namespace DentalHelperLib
{
    public static class SaveSceneResultIsOkConverter
    {
        public static bool AllowContinue(SaveSceneResult result) => result == SaveSceneResult.Ok;
    }
}
