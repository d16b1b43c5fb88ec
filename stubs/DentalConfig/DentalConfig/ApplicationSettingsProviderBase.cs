// Stand-in for the CAD host's application settings base class (DentalConfig.ApplicationSettingsProviderBase).
namespace DentalConfig
{
    public class ApplicationSettingsProviderBase
    {
        public static bool IsInternalBuild { get; set; }

        public string UserSettingsStorageDir { get; set; }

        public string ConfigDir { get; set; }
    }
}
