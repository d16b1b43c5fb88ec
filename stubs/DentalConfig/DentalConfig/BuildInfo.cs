// Stand-in for the CAD host's build stamp (DentalConfig.BuildInfo), which the host's build system fills in; unset here.
namespace DentalConfig
{
    public static class BuildInfo
    {
        public static string BuildSystemString { get; set; }

        public static int BuildNumberDay { get; set; }
    }
}
