/*
 * Builds library paths for a registration device from the jaw's device ID. The ID must split on
 * '_' into exactly two parts, a manufacturer and a library name. These two parts give the folder
 * LibDir/prostheticplaneregister/manufacturer/library. Model, mesh and render effect file paths
 * are all joined inside that folder, so an invalid ID makes every method throw.
 */
using DentalConfig;
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalGUIHelper;
using EnumerableExtensions;
using System;
using System.Runtime.InteropServices;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services
{
    /// <summary>
    /// Implementation of IProstheticPlaneRegistrationDeviceConfigService.<br/><br/>
    /// Checks device id and returns paths to lib folder, model and render effect file.<br/>
    /// </summary>
    internal class ProstheticPlaneRegistrationDeviceConfigService : IProstheticPlaneRegistrationDeviceConfigService
    {
        private const string _libFolderRootName = "prostheticplaneregister";
        private const string _customerName = "talmevia";
        private const string _subFolderName = "ProstheticPlaneRegistrationDevice";
        private const string _filename = "model.xml";
        private const string _renderEffectFileExtension = ".renderEffect";
        private const char _splitCharInDeviceID = '_';

        internal IFileSystemService FileService { get; }

        /// <inheritdoc />
        public ProstheticPlaneRegistrationDeviceConfigService(IFileSystemService? fileService = null)
        {
            // Without a supplied service a new FileSystemService is used, so the class works with
            // no setup.
            this.FileService = fileService ?? new FileSystemService();
        }

        /// <inheritdoc />
        public string GetProstheticPlaneRegistrationDeviceModelFolderPath(IJaw jaw)
        {
            var manufacturerAndLibraryName = this.GetManufacturerAndLibraryName(jaw);
            // Example: ID "abc_def" gives LibDir/prostheticplaneregister/abc/def.
            return FileService.JoinPaths(Config.ApplicationSettings.LibDir,
                _libFolderRootName,
                manufacturerAndLibraryName[0],
                manufacturerAndLibraryName[1]);
        }

        /// <inheritdoc />
        public string GetProstheticPlaneRegistrationDeviceModelFilePath(IJaw jaw)
        {
            var manufacturerAndLibraryName = this.GetManufacturerAndLibraryName(jaw);
            // Same folder as GetProstheticPlaneRegistrationDeviceModelFolderPath, with the fixed
            // file name model.xml added.
            return FileService.JoinPaths(Config.ApplicationSettings.LibDir,
                _libFolderRootName,
                manufacturerAndLibraryName[0],
                manufacturerAndLibraryName[1],
                _filename);
        }

        /// <inheritdoc />
        public string GetMeshFilePath(IJaw jaw, string fileNameWithExtension)
        {            
            // The caller's name is used as given, including its extension.
            return FileService.JoinPaths(this.GetProstheticPlaneRegistrationDeviceModelFolderPath(jaw), fileNameWithExtension);
        }

        /// <inheritdoc />
        public string GetRenderEffectFilePath(IJaw jaw, string fileNameWithoutExtension)
        {
            // The ".renderEffect" extension is appended, so callers pass the bare name.
            return FileService.JoinPaths(this.GetProstheticPlaneRegistrationDeviceModelFolderPath(jaw), fileNameWithoutExtension + _renderEffectFileExtension);
        }
        private string[] GetManufacturerAndLibraryName(IJaw jaw)
        {
            string deviceID = jaw.Teeth.GetOcclusalPlaneRegistrationDeviceID();
            // Null, empty, "abc" and "a_b_c" are all rejected; only IDs with exactly one '_' pass,
            // though either part may be empty, as in "abc_".
            if (deviceID.IsNullOrEmpty() || deviceID.Split(_splitCharInDeviceID) is not { Length: 2 })
            {
                throw new ArgumentException("ProstheticPlaneRegistrationDeviceConfigService_ ProstheticBiteTemplateChecks_GetOcclusalPlaneRegistrationDeviceID_Invalid");
            }
            return deviceID.Split(_splitCharInDeviceID);
        }
    }
}
