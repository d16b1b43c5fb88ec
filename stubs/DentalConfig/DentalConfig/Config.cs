// Stand-in for the CAD host's static configuration of the CAD program (DentalConfig.Config): its application settings.
namespace DentalConfig
{
    public class Config : ConfigBase
    {
        public static new ApplicationSettingsDB ApplicationSettings { get; set; } = new ApplicationSettingsDB();
    }
}
