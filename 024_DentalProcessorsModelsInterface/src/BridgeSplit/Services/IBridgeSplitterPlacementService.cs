namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitterPlacementService
{
    /// <summary>
    /// Applies a calculated transformation to the bridge splitter.
    /// </summary>
    /// <param name="bridgeSplitter">The bridge splitter to be transformed.</param>
    /// <param name="insertionAxis">The insertion axis of the splitter.</param>
    /// <param name="sideAxis">The side axis of the splitter.</param>
    /// <param name="location">The location for the splitter placement.</param>
    void ApplyTransformationToSplitter(ToothPart bridgeSplitter, Vec3 insertionAxis, Vec3 sideAxis, Vec3 location);

    /// <summary>
    /// The splitter is passed separately from splitModel, because the model does not hold it yet at
    /// this stage.
    /// </summary>
    void PlaceSplitter(BridgeSplitModel splitModel, ToothPart newSplitterNotYetInModel);
}
