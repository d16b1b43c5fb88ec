#region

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
    }
}
