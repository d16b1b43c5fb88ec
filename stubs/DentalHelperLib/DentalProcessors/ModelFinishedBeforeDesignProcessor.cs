// Stand-in for the CAD host's DentalProcessors.ModelFinishedBeforeDesignProcessor, the model builder's last step.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelFinishedBeforeDesignProcessor : IProcessor
    {
        // Whether accepting marks the jaw as needing a save.
        public bool SetJawNeedSaveSceneFlagAfterAccept { get; set; } = true;
    }
}
