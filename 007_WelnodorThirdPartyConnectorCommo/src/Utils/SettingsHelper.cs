using DentalConfigControl;

namespace Welnodor.ThirdPartyConnector.Common.Utils
{
    /// <summary>
    /// Contains helper methods for settings of DsCoreConnector.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Updates the setting to the provided <paramref name="value"/> and stores it to the upcoming user settings file.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">The new value of the provided setting.</param>
        public static void AutomaticallyUpdateInUserSettings(this Setting setting, object value)
        {
            setting.CurrentValue = value;
            setting.SettingNeedsRestartAfterChange = false;
            setting.WasModifiedByUser = true;
            // The flags are set before ApplySetting so the change is applied as a user
            // modification needing no restart; the out result of ApplySetting is discarded.
            setting.ApplySetting(out _);
        }
    }
}
