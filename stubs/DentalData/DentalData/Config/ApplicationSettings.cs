// Stand-in for the CAD host's DentalData.Config.ApplicationSettings: the data layer's global settings.
namespace DentalData.Config
{
    public static class ApplicationSettings
    {
        public static string ImplantLibDir { get; set; }
    }
}
