using System;
using System.Collections.Generic;
using System.IO;
using DentalConfig;
using log4net;

namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Helper class to manage <see cref="ApplicationSettingsProviderBase" />.
    /// </summary>
    public static class ApplicationSettingsHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ApplicationSettingsHelper));
    
        /// <summary>
        /// Adds this application settings to a file and loads from it. If the file
        /// does not exists, one will be created. Will raise an exception if the filename is
        /// not rooted.
        /// </summary>
        /// <param name="appSettings"></param>
        /// <param name="fileName"></param>
        /// <param name="alias"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void ApplySettingsFromFile(this ApplicationSettingsProviderBase appSettings, string fileName, string alias)
        {
            // A relative path would depend on the process's current directory, so it is rejected
            // before anything is loaded. This is the only case that throws.
            if (!Path.IsPathRooted(fileName))
            {
                var message = $"Application settings path must be rooted, but {fileName} is not.";

                _logger.Error(message);

                throw new ArgumentException(message);
            }

            // Load failures are logged and swallowed, so the caller goes on with whatever values
            // appSettings already holds.
            try
            {
                // The alias is passed as the only entry of a new set.
                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(
                    fileName, appSettings, null, null, new HashSet<string> { alias });

                _logger.Debug($"Applied settings '{alias}' from file '{fileName}'.");
            }
            catch (Exception exception)
            {
                _logger.Error($"Could not apply settings '{alias}' from file '{fileName}'.", exception);
            }
        }
    }
}
