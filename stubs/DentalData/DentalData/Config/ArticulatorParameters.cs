// Stand-in for the CAD host's DentalData.Config.ArticulatorParameters: the configured articulator.
namespace DentalData.Config
{
    public static class ArticulatorParameters
    {
        public static ArticulatorSettings Settings { get; set; } = new ArticulatorSettings();

        public static ArticulatorSettings getArticulatorSettings() => Settings;

        // The same settings under the older name.
        public static ArticulatorSettings atsettings => Settings;

        // The file format is the host's; the stand-in keeps the current settings and remembers what was loaded.
        public static string LoadedFile { get; private set; }

        public static void Load(string fileName, Jaw jaw) => LoadedFile = fileName;
    }
}
