/*
 * Tests how the program loads its settings and language at start. It uses a temporary folder with
 * config and language subfolders, made afresh for each test. Start points the static settings at
 * that folder and loads. The tests check that user values override defaults, the derived mapping
 * file, the project id taken from a path, applying a language change and the version tag. The
 * static translation is saved at construction and restored in Dispose, which also deletes the
 * folder.
 */
using DentalConfig;
using DentalConfigControl;
using ZendeNo.InterOp._FENDELOR;

/// <summary>
/// Tests in the Config collection run one at a time because each replaces static Config state.
/// </summary>
[Collection(nameof(Config))]
public sealed class StartSettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly ITranslationProvider _translation = Config.Translation;

    public StartSettingsTests()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "config"));
        Directory.CreateDirectory(Path.Combine(_dir, "language"));
        File.WriteAllText(Path.Combine(_dir, "language", "english.xml"), @"<Translation><Text Key=""Crown_part_type_name"">Crown</Text></Translation>");
        File.WriteAllText(Path.Combine(_dir, "language", "german.xml"), @"<Translation><Text Key=""Crown_part_type_name"">Krone</Text></Translation>");
        // A non-XML file in the language folder, which the language list is expected to skip.
        File.WriteAllText(Path.Combine(_dir, "language", "readme.txt"), "");
        Config.Translation = new I18nProvider();
    }

    // The program as it starts: its settings read from the folders made here.
    private ApplicationSettingsInterOp3DS Start()
    {
        Config.ApplicationSettings = new ApplicationSettingsInterOp3DS
        {
            ConfigDir = Path.Combine(_dir, "config"),
            UserSettingsStorageDir = Path.Combine(_dir, "config"),
            LanguageFileFullName = Path.Combine(_dir, "language", "english.xml")
        };
        Config.LoadSettingsAndLanguage();
        return Config.ApplicationSettings;
    }

    [Fact]
    public void Start_LoadsDefaultsThenUserFile_AndTheLanguage_AndTheManufacturerPicksTheMappingFile()
    {
        // The default file sets both values and the user file only the manufacturer, so the output
        // format must come through from the defaults.
        File.WriteAllText(Path.Combine(_dir, "config", "Settings.Default.xml"), "<ApplicationSettingsInterOp3DS><PrinterManufacturerId>ABC</PrinterManufacturerId><OutputFormat>3MF</OutputFormat></ApplicationSettingsInterOp3DS>");
        File.WriteAllText(Path.Combine(_dir, "config", "Settings.User.xml"), "<ApplicationSettingsInterOp3DS><PrinterManufacturerId>XYZ</PrinterManufacturerId></ApplicationSettingsInterOp3DS>");

        var settings = Start();

        Assert.Equal(("XYZ", "3MF"), (settings.PrinterManufacturerId, settings.OutputFormat));
        // The mapping file name is built in the config folder from the manufacturer that won.
        Assert.Equal(Path.Combine(_dir, "config", "LIM_MAPPING_FENDELOR_XYZ.xml"), settings.MaterialMappingFile);
        Assert.Equal("Crown", Config.Translation["Crown_part_type_name"]);
    }

    [Fact]
    public void ProjectFolderWithTrailingSeparator_GivesTheFolderNameAsProjectId()
    {
        var settings = new ApplicationSettingsInterOp3DS { CommandLineFiles = new() { Path.Combine(_dir, "Case_1") + Path.DirectorySeparatorChar } };

        Assert.Equal((Path.Combine(_dir, "Case_1"), "Case_1"), (settings.ProjectDir, settings.ProjectId));
    }

    [Fact]
    public void LanguageSetting_ListsTheLanguageFiles_AndTheAppliedOneIsLoadedAtTheNextStart()
    {
        // ApplySettings writes into ApplicationSettingsDefault, so it must hold the started
        // settings first.
        Setting.ApplicationSettingsDefault = Start();
        var german = Path.Combine(_dir, "language", "german.xml");
        Assert.Equal(new[] { Path.Combine(_dir, "language", "english.xml"), german }, Setting.LanguageFiles());

        var language = new Setting(nameof(ApplicationSettingsProviderBase.LanguageFileFullName)) { CurrentValue = german, WasModifiedByUser = true, SettingNeedsRestartAfterChange = true };
        Setting.ApplySettings(new List<Setting> { language }, out var restartRequired);

        Assert.Equal((true, german), (restartRequired, Setting.ApplicationSettingsDefault.LanguageFileFullName));
        // A fresh start begins with english but ends with german, so the applied value outlived
        // the settings object it was written to.
        Assert.Equal(german, Start().LanguageFileFullName);
        Assert.Equal("Krone", Config.Translation["Crown_part_type_name"]);
    }

    [Fact]
    public void VersionTag_MarksReleaseBranchBuildsReleasedAndTestBranchBuildsReview()
    {
        var settings = new ApplicationSettingsInterOp3DS();
        try
        {
            BuildInfo.BuildSystemString = "Type: welnodor-AB12v3m2-rel";
            Assert.Equal("_(RELEASED_VERSION_BUILD)_", settings.InternalOrPrototypeVersionTagDefault);
            BuildInfo.BuildSystemString = "Type: generic-rev_12";
            Assert.Equal("welnodor_REVIEW_VERSION!_(build)_", settings.InternalOrPrototypeVersionTagDefault);
        }
        finally
        {
            // The static build string is set back to null whatever the assertions did.
            BuildInfo.BuildSystemString = null;
        }
    }

    public void Dispose()
    {
        Config.Translation = _translation;
        Directory.Delete(_dir, true);
    }
}
