/*
 * Declares read-only bridge split settings: the splitter directory and extensions, integer
 * transparency and message box options, and resave and view-insertion flags. It also declares part
 * types exempt from preparation cut checks and a per-tooth pontic test.
 */
namespace DentalProcessors.Models.Interface.BridgeSplit.Services;

public interface IBridgeSplitConfigService
{
    string SplitterDir { get; }
    string[] SupportedExtensions { get; }

    int BridgeSplitTransparencyMode { get; }
    bool ResaveSceneAfterSaveModifiedParts { get; }

    bool BridgeSplitEnableSetInsertionFromView { get; }
    int BridgeSplitReapplyMessageBoxOptions { get; }

    ToothPartTypeCollection IgnoreCheckPreparationCutOnBridgeParts { get; }
    ToothPartTypeCollection IgnoreCheckPreparationCutOnBridgeWithTeethOfParts { get; }

    bool ConsideredAsPontic(Tooth t);
}
