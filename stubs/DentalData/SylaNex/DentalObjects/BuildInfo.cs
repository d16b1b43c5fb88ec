// Stand-in for the CAD host's build information of its objects library (SylaNex.DentalObjects.BuildInfo).
namespace SylaNex.DentalObjects
{
    public static class BuildInfo
    {
        /// <summary>"branch/commit" of the build; empty for a local build.</summary>
        public static string BuildSystemString { get; set; } = "";
    }
}
