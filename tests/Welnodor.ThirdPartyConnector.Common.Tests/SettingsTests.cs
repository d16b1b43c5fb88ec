using DentalConfig;
using DentalConfigControl;
using Microsoft.Extensions.Logging.Abstractions;
using Welnodor.ThirdPartyConnector.Common.Services;
using Welnodor.ThirdPartyConnector.Common.Utils;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly TestSettingsFactory _factory;

    public SettingsTests()
    {
        // Config and user files are kept in separate folders.
        _factory = new TestSettingsFactory(new ApplicationSettingsProviderBase { ConfigDir = Path.Combine(_dir, "config"), UserSettingsStorageDir = Path.Combine(_dir, "user") });
        Directory.CreateDirectory(Path.Combine(_dir, "config"));
        Directory.CreateDirectory(Path.Combine(_dir, "user"));
    }

    /// <summary>
    /// The root element must match ApplicationSettingsClassName.
    /// </summary>
    private void Write(string path, string settings) => File.WriteAllText(path, $"<ConnectorSettings>{settings}</ConnectorSettings>");

    [Fact]
    public void BooleanSettingsComeFromUserThenSystemThenDefaultFile()
    {
        // With no files at all, the value passed in applies, and otherwise false.
        Assert.True(_factory.FromBoolean("AutoStart", true).CurrentValue is true);
        Assert.False((bool)_factory.FromBoolean("AutoStart").CurrentValue);

        // Without a system file, the default file is used.
        Write(Path.Combine(_dir, "config", "default.config"), "<AutoStart>true</AutoStart><Tray>true</Tray>");
        Assert.True((bool)_factory.FromBoolean("AutoStart").CurrentValue);

        Write(Path.Combine(_dir, "config", "system.config"), "<AutoStart>false</AutoStart>");
        Assert.False((bool)_factory.FromBoolean("AutoStart", true).CurrentValue);
        // The system file was read, so its missing Tray gives the default rather than the default file's value.
        Assert.False(_factory.FromBoolean("Tray").IsCheckBoxCheckedRightNow);

        // The user file wins. Reading it neither counts as a change by the user nor notifies the
        // app.
        Write(_factory.UserSettingsPath, "<AutoStart>true</AutoStart>");
        var setting = _factory.FromBoolean("AutoStart");
        Assert.Equal((true, (bool?)true, false), ((bool)setting.CurrentValue, setting.IsCheckBoxCheckedRightNow, setting.WasModifiedByUser));
        Assert.Empty(_factory.Notified);
    }

    [Fact]
    public void ChangedSettingsAreStoredInTheUserFile()
    {
        var setting = _factory.FromBoolean("AutoStart");
        // Setting the box stores the value in the user file and notifies the app once.
        setting.IsCheckBoxCheckedRightNow = true;
        Assert.Same(setting, Assert.Single(_factory.Notified));
        Assert.True((bool)_factory.FromBoolean("AutoStart").CurrentValue);

        var tray = _factory.FromBoolean("Tray");
        tray.AutomaticallyUpdateInUserSettings(true);
        Assert.True((bool)_factory.FromBoolean("Tray").CurrentValue);
        Assert.Same(tray, _factory.Notified.Last());
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Overrides the file names with ones written by these tests, and records every notification
    /// instead of passing it on.
    /// </summary>
    private class TestSettingsFactory(ApplicationSettingsProviderBase settings) : CrossAppSettingsFactory(NullLogger.Instance, settings)
    {
        public List<Setting> Notified { get; } = new();

        public override string ApplicationSettingsClassName => "ConnectorSettings";
        public override string UserSettingsFileName => "user.config";
        public override string SettingsFileName => "system.config";
        public override string DefaultSettingsFileName => "default.config";

        protected override void NotifyApp(Setting setting) => Notified.Add(setting);
    }
}
