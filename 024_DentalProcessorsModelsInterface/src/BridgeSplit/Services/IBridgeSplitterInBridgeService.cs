namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

/// <summary>
/// Handles inspection and cleanup of bridge splitters that belong to a bridge.
/// </summary>
public interface IBridgeSplitterInBridgeService
{
    /// <summary>
    /// Returns all scene parts that are bridge splitters and belong to the given bridge.
    /// </summary>
    /// <param name="bridge">The bridge part to search splitters for.</param>
    /// <returns>All splitter parts associated with the bridge.</returns>
    IEnumerable<ToothPart> FindExistingSplittersForBridge(ToothPart bridge);

    /// <summary>
    /// Returns the name of an existing splitter for a bridge.
    /// </summary>
    /// <param name="bridge">The bridge part to inspect.</param>
    /// <returns>The existing splitter name found.</returns>
    string FindExistingSplitterNameForBridge(ToothPart bridge);

    /// <summary>
    /// Returns the splitter names with tooth number for the given bridge if multiple splitters exist.
    /// </summary>
    /// <param name="bridge">The bridge part to inspect.</param>
    string SplitterNamesWithToothNumberForBridgeIfMultipleExisting(ToothPart bridge);

    /// <summary>
    /// Removes all splitters that belong to the given bridge.
    /// </summary>
    /// <param name="bridge">The bridge part whose splitters should be cleared.</param>
    void ClearExistingSplittersForBridge(ToothPart bridge);
}
