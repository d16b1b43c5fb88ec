/*
 * Builds the file system paths for a gothic arch tracer's library files under the application
 * library directory. The tracer ID read from the jaw's teeth is split on '_' into two segments,
 * which become two nested subfolders. The model file, model folder and mesh paths therefore share
 * the layout LibDir/gothicarchtracer/<first>/<second>/. All path joining goes through the file
 * system service, which the constructor accepts or creates.
 */
using System;
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalData.Config;
using DentalConfig.Extensions;

namespace DentalProcessorControls.GothicArchTracer.Services
{
    internal class GothicArchTracerConfigService : IGothicArchTracerConfigService
    {
        private const string _libFolderRootName = "gothicarchtracer";
        private const string _filename = "model.xml";
        private const char _splitCharInDeviceID = '_';
        
        internal IFileSystemService FileService { get; }
        
        /// <summary>
        /// A null argument falls back to a new FileSystemService, so callers and tests may pass
        /// their own implementation or none.
        /// </summary>
        public GothicArchTracerConfigService(IFileSystemService fileService = null)
        {
            FileService = fileService ?? new FileSystemService();
        }

        public string LibraryRootFolderPath => FileService.JoinPaths(ApplicationSettings.LibDir, _libFolderRootName);

        public string GetModelFilePath(IJaw jaw)
        {
            var names = GetManufacturerAndLibraryName(jaw);
            return FileService.JoinPaths(ApplicationSettings.LibDir, _libFolderRootName, names[0], names[1], _filename);
        }
        
        public string GetModelFolderPath(IJaw jaw)
        {
            var names = GetManufacturerAndLibraryName(jaw);
            return FileService.JoinPaths(ApplicationSettings.LibDir, _libFolderRootName, names[0], names[1]);
        }

        public string GetMeshFilePath(IJaw jaw, string fileNameWithExtension)
        {
            return FileService.JoinPaths(GetModelFolderPath(jaw), fileNameWithExtension);
        }

        /// <summary>
        /// For an ID such as "A_B" this returns ["A", "B"]. An empty ID, or one with no separator
        /// or more than one (e.g. "A" or "A_B_C"), throws ArgumentException.
        /// </summary>
        private string[] GetManufacturerAndLibraryName(IJaw jaw)
        {
            string id = ProstheticBiteTemplateChecks.GetGothicArchTracerID(jaw.Teeth);
            if (id.IsNullOrEmpty() || id.Split(_splitCharInDeviceID)?.Length != 2)
                throw new ArgumentException("GothicArchTracerConfigService_ ProstheticBiteTemplateChecks_GetGothicArchTracerID_Invalid");
            
            return id.Split(_splitCharInDeviceID);
        }
    }
}
