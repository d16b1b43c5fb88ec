using System.Reflection;

namespace dentalProject2Web.Tests;

public class ProgramTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp directory, which Dispose deletes recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string WriteFile(string name, string xml)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, xml);
        return path;
    }

    private static string FullUrl(string projectFile, string template)
    {
        try
        {
            // GetFullURL is a non-public instance method, so it is reached through reflection.
            return (string)typeof(DentalProjectUrlOpener).GetMethod("GetFullURL", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new DentalProjectUrlOpener(projectFile, template), null);
        }
        catch (TargetInvocationException e)
        {
            // Rethrowing the inner exception lets callers assert on the real type, such as
            // FileNotFoundException, rather than on TargetInvocationException.
            throw e.InnerException;
        }
    }

    [Fact]
    public void ShippedDefaultsTurnAProjectFileIntoItsUrl()
    {
        // ConfigDir is static, so each test sets it before Initialize.
        Config.ApplicationSettings.ConfigDir = Path.Combine(AppContext.BaseDirectory, "config");
        Assert.True(Program.Initialize());

        var project = WriteFile("case.dentalProject", "<DentalProject><Info><ProjectGUID>5a1e-77</ProjectGUID></Info></DentalProject>");
        Assert.Equal("https://portal.vendor.example/projects/5a1e-77", FullUrl(project, Config.ApplicationSettings.UrlTemplate));
    }

    [Fact]
    public void SettingsFileOverridesTheDefaults()
    {
        // The defaults file must sit beside the override, because Initialize reads both from
        // ConfigDir.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "config", "defaultsettings-db.xml"), Path.Combine(_dir, "defaultsettings-db.xml"));
        WriteFile("settings-db.xml", "<ApplicationSettings><UrlTemplate>https://lab.example/p?id={ProjectGUID}</UrlTemplate></ApplicationSettings>");
        Config.ApplicationSettings.ConfigDir = _dir;

        Assert.True(Program.Initialize());
        Assert.Equal("https://lab.example/p?id={ProjectGUID}", Config.ApplicationSettings.UrlTemplate);
    }

    [Fact]
    public void EveryPlaceholderIsFilledAndAMissingGuidOrFileGivesNoUrl()
    {
        // With two ProjectGUID elements, only the first value (g1) fills every placeholder.
        var project = WriteFile("a.dentalProject", "<DentalProject><ProjectGUID>g1</ProjectGUID><ProjectGUID>g2</ProjectGUID></DentalProject>");
        Assert.Equal("x/g1/y/g1", FullUrl(project, "x/{ProjectGUID}/y/{ProjectGUID}"));

        // A whitespace-only GUID yields no URL.
        var noGuid = WriteFile("b.dentalProject", "<DentalProject><ProjectGUID> </ProjectGUID></DentalProject>");
        Assert.Null(FullUrl(noGuid, "x/{ProjectGUID}"));

        Assert.Throws<FileNotFoundException>(() => FullUrl(Path.Combine(_dir, "missing.dentalProject"), "x/{ProjectGUID}"));
    }

    [Fact]
    public void ShippedLanguageFileGivesTheHowToText()
    {
        Assert.False(Program.LoadLanguageFromLanguageFile(Path.Combine(_dir, "missing.xml")));
        Assert.True(Program.LoadLanguageFromLanguageFile(Config.ApplicationSettings.LanguageFileFullName));

        var text = DentalConfig.ConfigBase.Translation.StringFormat("InstructionHowTo", "dentalProject2Web");
        Assert.StartsWith("dentalProject2Web opens the web page", text);
        Assert.Contains("{ProjectGUID}", text);
    }
}
