using System.Collections.Immutable;
using DentalConfig;
using DentalConfigControl;
using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.Services;

/// <summary>
/// The cross app settings factory is an abstract base class for creating and using settings components for connector components (e.g. scantransfer or libconnector).
/// Create the appropriate instances based on your usecase.
/// </summary>
public abstract class CrossAppSettingsFactory
{
    protected readonly ILogger Logger;

    /// <summary>
    /// The corresponding settings object of the app.
    /// </summary>
    protected readonly ApplicationSettingsProviderBase Settings;
    private readonly Lazy<List<KeyValuePair<string, string>>> _applicationSettingsProviderClassAndPath;

    /// <summary>
    /// Returns the name of the class which contains the settings for the app.
    /// </summary>
    public abstract string ApplicationSettingsClassName { get; }

    /// <summary>
    /// Returns the name of the user settings file.
    /// </summary>
    public abstract string UserSettingsFileName { get; }

    /// <summary>
    /// Returns the name of the system settings file.
    /// </summary>
    public abstract string SettingsFileName { get; }

    /// <summary>
    /// Returns the name of the default user settings file.
    /// </summary>
    public abstract string DefaultSettingsFileName { get; }

    /// <summary>
    /// Creates a new CrossAppSettingsFactory instance.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="settings"></param>
    public CrossAppSettingsFactory(ILogger logger, ApplicationSettingsProviderBase settings)
    {
        Logger = logger;
        Settings = settings;
        // Lazy because ApplicationSettingsClassName and UserSettingsPath are overridden members.
        // Evaluating them in this constructor would run derived code before the derived
        // constructor body has run. The list is built on first use and then reused.
        _applicationSettingsProviderClassAndPath = new(() =>
        [
            new(ApplicationSettingsClassName, UserSettingsPath),
        ]);
    }

    /// <summary>
    /// Implement this method to pass notify your app about the changed setting. Should call Settings.SaveToCustomConfigFile() or similar.
    ///
    /// Used when calling ApplySetting.
    /// </summary>
    /// <param name="setting">Setting that the user has interacted with and which should be loaded by the app config provider.</param>
    protected abstract void NotifyApp(Setting setting);

    /// <summary>
    /// The absolute path to the user settings file, located in the user settings storage directory.
    /// </summary>
    public string UserSettingsPath => Path.Join(Settings.UserSettingsStorageDir, UserSettingsFileName);

    /// <summary>
    /// Creates a new boolean setting and initializes the corresponding data source, value setter etc.
    /// </summary>
    /// <param name="applicationSettingName">The name of the setting, e.g. DefaultScanTransferRemoteDirectory</param>
    /// <param name="defaultValue">The defaultValue to be shown in the view. This will be displayed when no setting was found or cannot be loaded.</param>
    /// <returns>A setting containing the value, data source and identification for a config component of DsConnector.</returns>
    public Setting FromBoolean(string applicationSettingName, bool defaultValue = false)
    {
        var setting = Setting.FromBoolean(applicationSettingName, _applicationSettingsProviderClassAndPath.Value);
        setting.SettingNeedsRestartAfterChange = false;
        // IgnoreUIEvents stays on while the stored value and the checkbox state are set, so this
        // initialisation is not treated as user input.
        setting.IgnoreUIEvents = true;
        ApplyFromUserSettingsFile(setting, typeof(bool), defaultValue);
        // This is null when CurrentValue is not a bool.
        setting.IsCheckBoxCheckedRightNow = setting.CurrentValue as bool?;
        setting.IgnoreUIEvents = false;

        // This needs to be the last statement, since we do not want any value changed events after the view is loaded.
        setting.OnValueChanged += ApplySetting;

        return setting;
    }

    /// <summary>
    /// Tries to initialize the provided setting by reading and querying its associated user config file.
    /// </summary>
    /// <param name="setting">The setting which should be initialized.</param>
    /// <param name="settingType">The type of the setting. This is being used to assign the default value to the setting.</param>
    /// <param name="defaultValue">The default value of this setting.</param>
    private void ApplyFromUserSettingsFile(Setting setting, Type settingType, object? defaultValue = null)
    {
        // defaultValue is used only when its runtime type equals settingType exactly. Otherwise
        // value types get their zero value (false for bool), and reference types keep whatever
        // CurrentValue already held.
        void ApplyDefaultValue()
        {
            if (defaultValue != null && defaultValue.GetType() == settingType)
            {
                setting.CurrentValue = defaultValue;
            }
            else if (settingType.IsValueType)
            {
                setting.CurrentValue = Activator.CreateInstance(settingType);
            }
        }

        // Lookup order is user settings, then system settings, then default settings. The first
        // file whose query succeeds wins even if it yields null; the default is then applied and
        // later files are not consulted.
        var settingName = setting.ApplicationSettingName;
        var settingValue = Setting.QueryUserConfigFile(UserSettingsPath, ApplicationSettingsClassName, settingName, settingType, out var success);
        if (success)
        {
            if (settingValue != null)
            {
                setting.CurrentValue = settingValue;
                Logger.LogDebug("Loaded setting '{settingName}={settingValue}' from usersettings.", settingName, settingValue);
            }
            else
            {
                ApplyDefaultValue();
            }

            return;
        }

        settingValue = Setting.QueryUserConfigFile(Path.Join(Settings.ConfigDir, SettingsFileName), ApplicationSettingsClassName, settingName, settingType, out success);
        if (success)
        {
            if (settingValue != null)
            {
                setting.CurrentValue = settingValue;
                Logger.LogDebug("Loaded setting '{settingName}={settingValue}' from settings.", settingName, settingValue);
            }
            else
            {
                ApplyDefaultValue();
            }

            return;
        }

        settingValue = Setting.QueryUserConfigFile(Path.Join(Settings.ConfigDir, DefaultSettingsFileName), ApplicationSettingsClassName, settingName, settingType, out success);
        if (success)
        {
            if (settingValue != null)
            {
                setting.CurrentValue = settingValue;
                Logger.LogDebug("Loaded setting '{settingName}={settingValue}' from defaultusersettings.", settingName, settingValue);
            }
            else
            {
                ApplyDefaultValue();
            }

            return;
        }

        // None of the three files could be queried successfully.
        ApplyDefaultValue();
    }

    /// <summary>
    /// Attached to OnValueChanged in FromBoolean. The setting is applied before the derived class
    /// is notified.
    /// </summary>
    private void ApplySetting(Setting setting)
    {
        setting.ApplySetting(out _);
        NotifyApp(setting);
    }
}
