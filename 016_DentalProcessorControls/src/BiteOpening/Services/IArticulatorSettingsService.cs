namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalData;

    /// <summary>
    /// Service interface for loading articulator settings.
    /// </summary>
    public interface IArticulatorSettingsService
    {
        /// <summary>
        /// Loads the articulator settings from the specified folder.
        /// </summary>
        /// <param name="articulatorFolderName">The name of the articulator folder. Example: VirtualArticulator_Default, VirtualArticulator_Simples, VirtualArticulator_Complex, EdelweissArtex, SAM3, ArcusDigma3_Mean etc.</param>
        /// <param name="jaw">The jaw containing the scene and tooth parts to be used</param>
        /// <returns>Loaded articulator settings</returns>
        ArticulatorSettings LoadArticulatorSettings(string articulatorFolderName, IJaw jaw);
    }
}
