// Stand-in for the CAD host's DentalConfig.SelfTestDataTokenSpaceRuler: the data a self test run of the space ruler carries.
namespace DentalConfig
{
    public class SelfTestDataTokenSpaceRuler : SelfTestDataToken
    {
        public enum TestPlanEnum
        {
            VisualTestOfEveryPossibleToothPart,
        }

        public TestPlanEnum TestPlan { get; set; }

        public List<string> ScenesToTest { get; set; } = new List<string>();

        // The file listing scenes with the tooth part types they hold.
        public string ScenePartTypesPath { get; set; }

        public string ScenePath { get; set; }

        public bool SceneExceptionExceptionInterrupt { get; set; }

        // The tooth part types the scene now under test is measured on.
        public HashSet<DentalData.ToothPartType> ToothPartTypesToTest { get; set; }

        // Opens the space ruler; set by the host.
        public EventHandler ShowSpaceRulerControl { get; set; }

        // The log of the run; the path the log is written to.
        public string LogPath { get; set; }

        public System.IO.StreamWriter Writer { get; private set; }

        // Opens the log for appending; disposing the result closes it.
        public IDisposable CreateStreamWriter()
        {
            Writer = new System.IO.StreamWriter(LogPath, true);
            return Writer;
        }
    }
}
