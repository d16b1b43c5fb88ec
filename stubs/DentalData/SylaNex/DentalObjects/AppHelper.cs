// Stand-in for the CAD host's application helpers (SylaNex.DentalObjects.AppHelper): reading build system strings of the form "branch/commit".
namespace SylaNex.DentalObjects
{
    public static class AppHelper
    {
        public static string _BuildInfo_GetBranchName(string buildSystemString) =>
            string.IsNullOrEmpty(buildSystemString) ? "" : buildSystemString.Split('/')[0];

        /// <summary>True for a release branch ("release..."); an empty string gives the default.</summary>
        public static bool _BuildInfo_CheckForReleaseBranch(bool defaultValue, string buildSystemString) =>
            string.IsNullOrEmpty(buildSystemString) ? defaultValue : _BuildInfo_GetBranchName(buildSystemString).StartsWith("release", StringComparison.OrdinalIgnoreCase);
    }
}
