// Stand-in for the CAD host's DentalHelperLib.ModelBuilderHelper: the model builder's files of a jaw.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public static class ModelBuilderHelper
    {
        // The host writes the jaw's model parts for the model builder; no file is written here.
        public static void SaveAllModelParts(Jaw jaw, AsyncOperationWatchDog watchDog)
        {
        }
    }
}
