/*
 * Declares the metadata keys for bridge split data and one operation that writes that data from an
 * already processed split model.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitMetaDataService
{
    #region Metadata keys

    /// <summary>
    /// One key per side of the split, distinguished only by the A and B suffix.
    /// </summary>
    public const string BridgeSplitAppliedForToothAMetadataKey = "BridgeSplitAppliedForToothA";
    public const string BridgeSplitAppliedForToothBMetadataKey = "BridgeSplitAppliedForToothB";

    /// <summary>
    /// The key string differs from the constant's name, so changing the string would stop matching
    /// metadata already written under it.
    /// </summary>
    public const string BridgeSplitInsertionAxisMetadataKey = "BridgeSplitterLastAxis";

    public const string BridgeSplitCutThroughPreparationMetadataKey = "BridgeSplitterCutThroughPreparation";

    /// <summary>
    /// These names are plain strings that the compiler does not tie to any type, so they do not
    /// follow a rename or move of that processor class.
    /// </summary>
    public const string BridgeSplitProcessorTypeName = "DentalProcessors.BridgeSplitProcessor";
    public const string BridgeSplitProcessorName = "BridgeSplitProcessor";

    #endregion

    /// <summary>
    /// Writes the bridge-split-related metadata into the part.
    /// </summary>
    ///
    /// <param name="splitModel">The bridge split model (already processed).</param>
    void SetMetaData(BridgeSplitModel splitModel);
}
