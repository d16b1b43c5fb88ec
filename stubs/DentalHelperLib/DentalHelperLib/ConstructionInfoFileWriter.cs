// Stand-in for the CAD host's DentalData.ConstructionInfoFileWriter (its callers name it in DentalData): the construction info files of a project
// (one line per saved part file, written next to the project).
using System.IO;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalData;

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

    /// <summary>Writes the info files of the saved parts; returns the files written.</summary>
    public static List<string> ExportConstructionInfoFiles(Jaw jaw, InfoType infoType, List<ToothPart> savedParts)
        => ExportConstructionInfoFiles(jaw, savedParts.Select(p => p.PartType).ToList(), savedParts, null, null);

    public static List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(Jaw jaw, InfoType infoType, List<ToothPart> exclude)
        => FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(jaw, ConstructionInfoType.Construction, exclude, false);

    public static List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(Jaw jaw, InfoType infoType, List<ToothPart> exclude, bool includeSavedButMissing)
        => FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(jaw, ConstructionInfoType.Construction, exclude ?? new List<ToothPart>(), includeSavedButMissing);

    /// <summary>With includeSavedButMissing: the production parts (those with a save file name, "uninitialized_string" being none) whose file is gone.</summary>
    public static List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(Jaw jaw, ConstructionInfoType infoType, List<ToothPart> exclude, bool includeSavedButMissing)
        => !includeSavedButMissing || infoType == ConstructionInfoType.Disabled || jaw is null ? new()
         : jaw.AllParts.Where(p => !exclude.Contains(p) && p.SaveFileName is not (null or "uninitialized_string") && !File.Exists(p.SaveFileName)).ToList();

    // How a construction info file is looked for beside a loaded file.
    public enum InfoType
    {
        Undefined,
        Basic,
        ConstructionInfo,
        Both,
        TRY_MATCH_WITH_CARIES_REMOVAL_FILE_NAME,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_MATCH_WITH_CONSTRUCTION_FILE_NAME,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_READ_PARTIAL_FRAMEWORK_INFORMATION_FROM_XML_FILE_AS_TEXT,
        WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_OBTAIN_FRAMEWORK_INFORMATION_FROM_NESTING_FILE,
        WHEN_LOADING_FILES_SYSTEM_TRIES__ALL_AVAILABLE_INFO_WITH_LESS_PRIO_ON_NOT_MATCHING_NAMES,
        None,
        RestorationBlock,
    }

    // The construction info of a saved file; the host reads its info files, none are read here (null, nothing applied).
    public static ConstructionInfoFileXML.ConstuctionInfo FindConstructionInfoFileForSavedFile(string filename, ref string constructionInfoFileApplied, InfoType infoType, bool strict) => null;

    /// <summary>Writes the basic construction info file of the jaw's saved parts; false with the reason when it cannot.</summary>
    public static bool ExportConstructionInfo(Jaw jaw, out string errorMessage)
    {
        errorMessage = null;
        if (jaw?.ProjectDir is null)
        {
            errorMessage = "NoProjectDir";
            return false;
        }
        ExportConstructionInfoFiles(jaw, new List<ToothPartType>(), jaw.AllParts.Where(p => p.SaveFileName != null).ToList(), null, null);
        return true;
    }

    /// <summary>The construction info file of the jaw (the one ExportConstructionInfoFiles writes).</summary>
    public static string GetConstructionInfoFileNameByType(Jaw jaw, InfoType infoType) => jaw?.ProjectDir is null ? null : Path.Combine(jaw.ProjectDir, "ConstructionInfo.txt");

    /// <summary>Copies the saved files of the parts into the external nesting queue folder; returns the files queued.</summary>
    public static List<string> PopulateExternalNestingQueueDir(List<ToothPart> parts)
    {
        string dir = DentalData.Config.ApplicationSettings.ExternalNestingQueueDir;
        var queued = new List<string>();
        if (string.IsNullOrEmpty(dir) || parts == null)
            return queued;
        Directory.CreateDirectory(dir);
        foreach (var file in parts.Select(p => p.SaveFileName).Where(f => f != null && File.Exists(f)))
        {
            string target = Path.Combine(dir, Path.GetFileName(file));
            File.Copy(file, target, true);
            queued.Add(target);
        }
        return queued;
    }

    // The axis the height of a part is measured along: its tooth's insertion direction (NaN without a tooth).
    public static Vec3 GetEstimatePartMeasurementHeightAxis(ToothPart part) => part.Tooth?.GetInsertionDirection(out _, true) ?? Vec3.NaN;

    // Starts checking the signatures of the saved files ahead of an export; the host's check is absent, so at once.
    public static Task PrefetchVerifySignatureToAllowFastExportConstructionInfoAsync(Jaw jaw, AsyncOperationWatchDog watchDog) => Task.CompletedTask;

    // Writes the jaw's object files the construction info names, if required, and gives the files written; the host's
    // writer is absent, none are written.
    public static List<string> ExportJawObjectFilesForConstructionInfoFileWriterIfRequired(Jaw jaw, InfoType infoType) => new List<string>();

    // The form with the info type and file name of the processor.
    public static bool ExportConstructionInfo(Jaw jaw, ConstructionInfoType infoType, string fileName) => ExportConstructionInfo(jaw, out _);
}
