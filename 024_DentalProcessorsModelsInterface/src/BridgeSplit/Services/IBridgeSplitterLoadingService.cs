/*
 * Declares listing the available splitter names and loading one by name into a scene for a split
 * model.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitterLoadingService
{
    IEnumerable<string> GetSplitterNames();
    void LoadAndPlaceSplitter(BridgeSplitModel splitModel, Scene scene, string splitterName);
}
