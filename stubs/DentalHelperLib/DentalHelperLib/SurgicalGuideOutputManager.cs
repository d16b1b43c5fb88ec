// Stand-in for the CAD host's DentalHelperLib.SurgicalGuideOutputManager: the output data (exported guide files) attached to a
// jaw's surgical guide. No output data is kept here.
using DentalData;

namespace DentalHelperLib
{
    public class SurgicalGuideOutputManager
    {
        private static readonly Dictionary<Jaw, SurgicalGuideOutputManager> instances = new Dictionary<Jaw, SurgicalGuideOutputManager>();

        // The manager of the given jaw.
        public static SurgicalGuideOutputManager Instance(Jaw jaw)
        {
            if (!instances.TryGetValue(jaw, out var manager))
                instances[jaw] = manager = new SurgicalGuideOutputManager();
            return manager;
        }

        // Asks the user whether the output data may be deleted; without output data there is nothing to ask and the answer is yes.
        public bool AskUserToDeleteSurgicalGuideOutputData()
        {
            return true;
        }

        // Deletes the guide's output files in the project folder; the host writes none here, so there is nothing to delete.
        public void DeleteSurgicalGuideOutputDataFromProjectDir()
        {
        }
    }
}
