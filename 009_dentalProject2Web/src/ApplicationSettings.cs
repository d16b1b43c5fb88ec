/*
 * Holds the URL template setting and sets the user settings file name when an instance is built.
 */
using DentalConfig;

namespace dentalProject2Web
{
    [welnodor.GenerateXmlSerializerInclude]
    public class ApplicationSettings : ApplicationSettingsProviderBase
    {
        private string _urlTemplate;

        /// <summary>
        /// Run opens a URL only if this value contains {ProjectGUID}.
        /// </summary>
        public string UrlTemplate
        {
            get { return _urlTemplate; }
            set { _urlTemplate = value; }
        }

        public ApplicationSettings()
        {

            UserSettingsFileName = "usersettings-db.xml";
        }
    }
}
