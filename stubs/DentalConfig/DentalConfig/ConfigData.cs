// Stand-in for the CAD host's DentalConfig.ConfigData: the application's configuration data (its name only here).
namespace DentalConfig
{
    public static class ConfigData
    {
        // The application's name, as message box captions show it.
        public static string ApplicationName { get; set; }
    }
}
