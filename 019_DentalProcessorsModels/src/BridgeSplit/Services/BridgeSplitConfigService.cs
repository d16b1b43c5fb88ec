/*
 * Exposes bridge-split settings, mostly passed through from application settings, along with fixed
 * part type lists and splitter file extensions. It also holds the rule that decides whether a
 * tooth counts as a pontic.
 */
using DentalData;
using DentalData.Config;
using DentalProcessors.Models.Interface.BridgeSplit.Services;

namespace DentalProcessors.Models.BridgeSplit.Services;

public class BridgeSplitConfigService: IBridgeSplitConfigService
{
    /// <summary>
    /// Splitter files are looked up in a folder under the library directory, joined with backslash
    /// separators.
    /// </summary>
    public string SplitterDir => ApplicationSettings.LibDir + "\\bridgesplitter\\";
    public  string[] SupportedExtensions => [".stl", ".off", ".sdfa", ".obj"];

    public int BridgeSplitTransparencyMode => ApplicationSettings.BridgeSplitTransparencyMode;

    public bool ResaveSceneAfterSaveModifiedParts =>
        ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts;

    public bool BridgeSplitEnableSetInsertionFromView =>
        ApplicationSettings.BridgeSplitEnableSetInsertionFromView;

    public int BridgeSplitReapplyMessageBoxOptions => ApplicationSettings.BridgeSplitReapplyMessageBoxOptions;

    public ToothPartTypeCollection IgnoreCheckPreparationCutOnBridgeParts =>
        [
            ToothPartType.SubCreatedBodyInCementGap,
            ToothPartType.ConnectorOcclusalDesign
        ];

    public ToothPartTypeCollection IgnoreCheckPreparationCutOnBridgeWithTeethOfParts =>
    [
        ToothPartType.PonticSurface, ToothPartType.PonticSurfaceOriginal, ToothPartType.CrownSeminaturalSubtraction
    ];

    /// <summary>
    /// The checks run in order and each later one overrides the earlier result. A pontic-type tooth
    /// stays a pontic only if it is an implant or abutment, and Ovate is always a pontic. Waxups
    /// count only when they have no preparation part and are an implant or abutment. Connector,
    /// Final and Temporary count exactly when they are an implant or abutment.
    /// </summary>
    public bool ConsideredAsPontic(Tooth t)
    {
        var isPontic = ReconstructionTypeCollection.Pontics.Contains(t.ReconstructionType);

        if (isPontic && t.ImplantType is not ImplantType.Implant and not ImplantType.Abutment)
        {
            isPontic = false;
        }

        if (t.ReconstructionType == ReconstructionType.Ovate)
        {
            isPontic = true;
        }

        if (ReconstructionTypeCollection.Waxups.Contains(t.ReconstructionType))
        {
            isPontic = t.GetPartByType(ToothPartTypeCollection.Preparations) is null
                       && t.ImplantType is ImplantType.Implant or ImplantType.Abutment;
        }

        if (t.ReconstructionType is ReconstructionType.Connector or ReconstructionType.Final or ReconstructionType.Temporary)
        {
            isPontic = t.ImplantType is ImplantType.Implant or  ImplantType.Abutment;
        }

        return isPontic;
    }
}
