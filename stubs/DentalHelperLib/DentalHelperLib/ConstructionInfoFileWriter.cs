// Stand-in for the CAD host's DentalHelperLib.ConstructionInfoFileWriter: the construction info files of a project
// (one line per saved part file, written next to the project).
using System.IO;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalHelperLib;

public static class ConstructionInfoFileWriter
{
    /// <summary>Writes the info file and returns the files written (none when cancelled or without a project folder).</summary>
    public static List<string> ExportConstructionInfoFiles(Jaw jaw, List<ToothPartType> modifiedPartTypes, List<ToothPart> savedParts, string errorTitle, AsyncOperationWatchDog watchDog)
    {
        if (jaw?.ProjectDir is null || watchDog?.CancellationPending == true) return new();
        string file = Path.Combine(jaw.ProjectDir, "ConstructionInfo.txt");
        File.WriteAllLines(file, savedParts.Select(p => p.SaveFileName ?? p.FileName ?? string.Empty));
        return new() { file };
    }

    /// <summary>Writes the info files of the saved parts; returns the files written.</summary>
    public static List<string> WriteConstructionInfoFiles(bool showErrorMessages, Jaw jaw, InfoType infoType, object viewerJaw, List<ToothPart> savedParts)
        => ExportConstructionInfoFiles(jaw, savedParts.Select(p => p.PartType).ToList(), savedParts, null, null);

    public static List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(Jaw jaw, InfoType infoType, List<ToothPart> exclude)
        => FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(jaw, ConstructionInfoType.Construction, exclude, false);

    /// <summary>With includeSavedButMissing: the production parts (those with a save file name) whose file is gone.</summary>
    public static List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(Jaw jaw, ConstructionInfoType infoType, List<ToothPart> exclude, bool includeSavedButMissing)
        => !includeSavedButMissing || infoType == ConstructionInfoType.Disabled || jaw is null ? new()
         : jaw.AllParts.Where(p => !exclude.Contains(p) && p.SaveFileName != null && !File.Exists(p.SaveFileName)).ToList();

    // How a construction info file is looked for beside a loaded file.
    public enum InfoType
    {
        Undefined,
        TRY_MATCH_WITH_CARIES_REMOVAL_FILE_NAME,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_MATCH_WITH_CONSTRUCTION_FILE_NAME,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_READ_PARTIAL_FRAMEWORK_INFORMATION_FROM_XML_FILE_AS_TEXT,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_OBTAIN_FRAMEWORK_INFORMATION_FROM_NESTING_FILE,
        WHEN_LOADING_FILES_SYSTEM_TRIES__ALL_AVAILABLE_INFO_WITH_LESS_PRIO_ON_NOT_MATCHING_NAMES,
    }

    // The construction info of a saved file; the host reads its info files, none are read here (null, nothing applied).
    public static ConstructionInfoFileXML.ConstuctionInfo FindConstructionInfoFileForSavedFile(string filename, ref string constructionInfoFileApplied, InfoType infoType, bool strict) => null;

    // The axis the height of a part is measured along: its tooth's insertion direction (NaN without a tooth).
    public static Vec3 GetEstimatePartMeasurementHeightAxis(ToothPart part) => part.Tooth?.GetInsertionDirection(out _, true) ?? Vec3.NaN;
}
