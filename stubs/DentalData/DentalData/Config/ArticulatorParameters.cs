// Stand-in for the CAD host's DentalData.Config.ArticulatorParameters: the configured articulator.
namespace DentalData.Config
{
    public static class ArticulatorParameters
    {
        public static ArticulatorSettings Settings { get; set; } = new ArticulatorSettings();

        public static ArticulatorSettings getArticulatorSettings() => Settings;
    }
}
