/*
 * Exposes one shared ApplicationSettings instance, created by the static constructor, through the
 * base class's settings field.
 */
using welnodor;
using System.Windows;
using DentalConfig;
using System.Xml.Serialization;

namespace dentalProject2Web
{
    class Config : ConfigBase
    {
        static Config()
        {

            ApplicationSettings = new ApplicationSettings();
        }

        public new static ApplicationSettings ApplicationSettings
        {
            // The `as` cast gives null if the shared field holds another provider type.
            get { return _ApplicationSettingsProviderBase as ApplicationSettings; }
            set { ConfigBase._ApplicationSettingsProviderBase = value; }
        }
    }
}
