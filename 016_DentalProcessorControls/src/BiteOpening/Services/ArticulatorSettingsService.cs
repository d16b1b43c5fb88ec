using DentalBaseDotNet;
using DentalConfig;

using DentalData;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object provides meanss to define a "deus ex machina" for the mechanical part of the digital 3D-articulator.
    /// </summary>
    public class ArticulatorSettingsService : IArticulatorSettingsService
    {
        internal DentalConfig.Services.FileSystem.IFileSystemService FileSystemService { get; }
        
        /// <summary>
        /// The settings file path is LibDir/articulator/&lt;folder&gt;/articulatorparameters.xml.
        /// </summary>
        private readonly string ArticulatorLibraryRootFolderName = "articulator";

        private readonly string ArticulatorConfigFileName = "articulatorparameters.xml";

        /// <summary>
        /// Ctor for DI with a functional default argument
        /// </summary>
        /// <param name="fileSystemService">(default) instance of <see cref="DentalConfig.Services.FileSystem.FileSystemService"/></param>
        public ArticulatorSettingsService(DentalConfig.Services.FileSystem.IFileSystemService fileSystemService = null)
        {
            // A null argument falls back to a new FileSystemService.
            FileSystemService = fileSystemService ?? new DentalConfig.Services.FileSystem.FileSystemService();
        }

        /// <summary>
        /// Loads the articulator settings from an XML file located in the specified subfolder
        /// of the library root folder for articulators.
        /// </summary>
        /// <param name="articulatorFolderName">The name of the articulator subfolder.</param>
        /// <param name="jaw">jaw for the sale settings.</param>
        /// <returns>
        /// A <see cref="ArticulatorSettings"/> instance containing the loaded settings.
        /// </returns>
        public ArticulatorSettings LoadArticulatorSettings(string articulatorFolderName, IJaw jaw)
        {
            // For a folder named X this is LibDir/articulator/X/articulatorparameters.xml.
            var filePath = FileSystemService.JoinPaths(
                DentalData.Config.ApplicationSettings.LibDir,
                this.ArticulatorLibraryRootFolderName,
                articulatorFolderName,
                this.ArticulatorConfigFileName
            );

            // The jaw is cast with `as`, so an IJaw that is not a Jaw arrives as null.
            DentalData.Config.ArticulatorParameters.Load(filePath, jaw as Jaw);

            return DentalData.Config.ArticulatorParameters.getArticulatorSettings();
        }
    }
}
