using System.Reflection;
using DentalConfig;

namespace SolverenInstallerStartInstalledClientOrShowWebPage.Tests;

public class ProgramTests
{
    /// <summary>
    /// BuildFinalUri is non-public and reached by reflection, so renaming it or changing its
    /// parameters breaks this helper only at run time.
    /// </summary>
    private static string BuildFinalUri(string url, string query) =>
        (string)typeof(Program).GetMethod("BuildFinalUri", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [url, query]);

    [Fact]
    public void DownloadUrlCarriesTheEncodedAppInfoAndKeepsAnExistingQuery()
    {
        var query = Program.ToQueryString(new Dictionary<string, string>
        {
            { "applicationCID", "C 1" }, { "applicationType", "Lab" }, { "applicationVersion", "3.2" }, { "vpn", "A&B" }
        });

        // Values are form-encoded: a space becomes '+' and '&' becomes %26, e.g. "A&B" gives
        // vpn=A%26B.
        Assert.Equal("https://dl.example/page?applicationCID=C+1&applicationType=Lab&applicationVersion=3.2&vpn=A%26B",
            BuildFinalUri("https://dl.example/page", query));
        // An existing query is kept and the new part is joined with '&', not with a second '?'.
        Assert.Equal("https://dl.example/page?lang=en&vpn=A%26B", BuildFinalUri("https://dl.example/page?lang=en", "vpn=A%26B"));
    }

    [Fact]
    public void UserSettingsLoadOverTheShippedDefaults()
    {
        var user = Path.GetTempFileName();
        File.WriteAllText(user, "<ApplicationSettingsInstallAndUpdateTool><DownloadPageUrl>https://mirror.example/get</DownloadPageUrl>"
            + "<ApplicationCID>C7</ApplicationCID></ApplicationSettingsInstallAndUpdateTool>");
        var settings = Config.ApplicationSettings;

        // Order matters: the shipped defaults load first and the user file second, so user values
        // win, and fields the user file omits keep their earlier values.
        foreach (var file in new[] { Path.Combine(settings.ConfigDir, "defaultsettings-exoinstallerhelper.xml"), user })
            ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(file, settings, "SolverenInstallerStartInstalledClientOrShowWebPage", (HashSet<string>)null, (ISet<string>)null, true, null);
        File.Delete(user);

        Assert.Equal("https://mirror.example/get", settings.DownloadPageUrl);
        Assert.Equal("C7", settings.ApplicationCID);
        Assert.Equal("", settings.ApplicationType);
        Assert.Equal(@"%ProgramW6432%\SolverenInstaller\SolverenInstaller.exe", settings.SolverenInstallerLocation);
    }
}
