/*
 * Two string settings are held in a provider object that Config installs into the ConfigBase
 * shared provider slot when the class is first used. Config.ApplicationSettings reads that slot
 * back as this type, so anything that assigns the slot changes what every reader of Config sees.
 */
using welnodor;

using log4net;
using DentalConfig;

namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Represents the application-scope settings.
    /// </summary>
    [GenerateXmlSerializerIncludeAttribute]
    public class ApplicationSettingsUploadToolCommon: ApplicationSettingsProviderBase
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ApplicationSettingsUploadToolCommon));

        public ApplicationSettingsUploadToolCommon()
        {
        }

        public string Share3DPreviewRequestPath { get; set; }

        public string Target { get; set; }
    }

    /// <summary>
    /// Represents the BaseConfiguration
    /// </summary>
    public class Config : ConfigBase
    {
        /// <summary>
        /// Static constructor which is responsible to initialize the deviceSettings
        /// </summary>
        static Config()
        {
            // The static constructor runs before the first access to Config, so the getter finds
            // an instance here unless other code assigns the slot.
            Config.ApplicationSettings = new ApplicationSettingsUploadToolCommon();
        }

        public new static ApplicationSettingsUploadToolCommon ApplicationSettings
        {
            // Because of the `as` cast, this returns null if the slot holds a provider of another
            // type.
            get { return ConfigBase._ApplicationSettingsProviderBase as ApplicationSettingsUploadToolCommon; }
            set { ConfigBase._ApplicationSettingsProviderBase = value; }
        }
    }
}
