namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalData;

    /// <summary>
    /// Service interface for persisting and reading <see cref="BiteOpeningMetaData"/> from the meta data of a <see cref="DentalData.ToothPart"/>.
    /// </summary>
    public interface IBiteOpeningMetaDataService
    {
        /// <summary>
        /// Loads the bite opening meta data from the specified tooth part.
        /// </summary>
        /// <param name="toothPartForStorage">The tooth part containing the meta data</param>
        /// <returns>Loaded <see cref="BiteOpeningMetaData"/>, or null if no meta data exists</returns>
        BiteOpeningMetaData? LoadData(ToothPart toothPartForStorage);

        /// <summary>
        /// Saves the bite opening meta data to the specified tooth part.
        /// </summary>
        /// <param name="toothPartForStorage">The tooth part to save the meta data to</param>
        /// <param name="data">The <see cref="BiteOpeningMetaData"/> to save</param>
        void SaveData(ToothPart toothPartForStorage, BiteOpeningMetaData data);
    }
}
