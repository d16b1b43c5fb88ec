#region

using System.IO;
using welnodor;
using DentalConfig;

#endregion

namespace ZendeNo.InterOp._FENDELOR
{
    public class Config : ConfigBase
    {
        public static ApplicationSettingsInterOp3DS ApplicationSettings
        {
            get { return _ApplicationSettingsProviderBase as ApplicationSettingsInterOp3DS; }
            set { _ApplicationSettingsProviderBase = value; }
        }

        /// <summary>
        /// Installs the settings instance at type load. The getter returns null if the base field
        /// later holds a provider of a different type.
        /// </summary>
        static Config()
        {
            ApplicationSettings = new ApplicationSettingsInterOp3DS();
        }

        /// <summary>
        /// The start's loading, as the suite's other programs do it: the settings shipped in ConfigDir
        /// (Settings.Default.xml), then the user's file (UserSettingsFileName in UserSettingsStorageDir) over them,
        /// then the language file they name. A missing settings file changes nothing; a language file that cannot be
        /// read leaves the texts untranslated.
        /// </summary>
        public static void LoadSettingsAndLanguage()
        {
            ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(Path.Combine(ApplicationSettings.ConfigDir, "Settings.Default.xml"), ApplicationSettings, "TransferTo3DPrinter");
            ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(Path.Combine(ApplicationSettings.UserSettingsStorageDir, ApplicationSettings.UserSettingsFileName), ApplicationSettings, "TransferTo3DPrinter");
            try
            {
                Translation.Load(ApplicationSettings.LanguageFileFullName);
            }
            catch
            {
            }
        }
    }
}
