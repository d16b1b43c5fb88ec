// Stand-in for the CAD host's DentalHelperLib.Ortho.StudyModelHelper: the study model files of an ortho case.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib.Ortho
{
    public static class StudyModelHelper
    {
        // The host writes the jaw's model parts as study model files; no file is written here.
        public static void SaveAllModelParts(Jaw jaw, IDentalCADWindow window, AsyncOperationWatchDog watchDog)
        {
        }
    }
}
