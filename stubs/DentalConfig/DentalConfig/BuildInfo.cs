// Stand-in for the CAD host's build information of the program (DentalConfig.BuildInfo).
namespace DentalConfig
{
    public static class BuildInfo
    {
        /// <summary>"branch/commit" of the build; empty for a local build.</summary>
        public static string BuildSystemString { get; set; } = "";
    }
}
