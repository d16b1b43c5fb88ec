namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalData;
    using DentalProcessorControls.BiteOpening.Models;

    /// <summary>
    /// Service interface for creating articulation models.
    /// </summary>
    public interface IArticulationModelFactoryService
    {
        /// <summary>
        /// Creates an articulation model for bite-opening operations.
        /// </summary>
        /// <param name="articulatorName">The name of the articulator. Example: VirtualArticulator_Default, VirtualArticulator_Simples, VirtualArticulator_Complex, EdelweissArtex, SAM3, ArcusDigma3_Mean etc.</param>
        /// <param name="jaw">The jaw containing the scene and tooth parts to be used</param>
        /// <returns>BiteOpeningArticulationModel</returns>
        BiteOpeningArticulationModel CreateArticulationModel(
            string articulatorName,
            IJaw jaw);
    }
}
