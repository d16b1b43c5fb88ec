namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Covers production file export and construction info export.
/// SetCurrentDirectoryToCheckWriteAccess changes the process-wide current directory, which every
/// thread shares, so code relying on relative paths sees the jaw directory afterwards.
/// ExportConstructionInfoFiles takes an AsyncOperationWatchDog under the name cancellationToken,
/// the same type that SaveToFileForProduction receives.
/// </summary>
public interface IConstructionWriterService
{
    /// <summary>
    /// filename is nullable, like the result of GetSaveForProductionFileName, so both the caller
    /// and the implementation must handle null.
    /// </summary>
    RetVal SaveToFileForProduction(ToothPart part, string? filename, AsyncOperationWatchDog watchDog);

    /// <summary>
    /// Builds the path and file name of the production file for the given <see cref="ToothPart"/>.
    /// </summary>
    /// <param name="part">Part which later output filename will be generated.</param>
    /// <returns>The path and file name.</returns>
    string? GetSaveForProductionFileName(ToothPart part);

    /// <summary>
    /// Sets the current directory to the jaw's directory and checks its write access.
    /// </summary>
    /// <param name="jaw">Jaw whose directory is used.</param>
    /// <param name="showMessage">If true, shows messages when the directory is inaccessible or has no write access.</param>
    /// <returns>True when the jaw directory is accessible with write access; otherwise false.</returns>
    bool SetCurrentDirectoryToCheckWriteAccess(IJaw jaw, bool showMessage);

    /// <summary>
    /// Exports construction info files for the parts of the jaw.
    /// </summary>
    /// <param name="jaw">Jaw in which will be searched for touched parts or parts that need a new save.</param>
    /// <param name="possiblyModifiedPartTypes">Possibly modified part types by last algorithm.</param>
    /// <param name="possiblySavedPartTypes">Possibly saved parts by last algorithm or other processor.</param>
    /// <param name="showErrorMessageInCaseOfProblemsWithThisTitleOrNull">The error message title, or if null do not show message.</param>
    /// <param name="cancellationToken">Cancellation token which may be used to cancel the function.</param>
    /// <returns>True on success, false otherwise.</returns>
    bool ExportConstructionInfoFiles(IJaw jaw, ToothPartTypeCollection possiblyModifiedPartTypes, IEnumerable<ToothPart> possiblySavedPartTypes, string? showErrorMessageInCaseOfProblemsWithThisTitleOrNull, AsyncOperationWatchDog cancellationToken);
        
    /// <summary>
    /// Finds the <see cref="ToothPart"/> instances of the <see cref="IJaw"/> that need to be resaved
    /// before construction info files can be exported.
    /// </summary>
    /// <param name="jaw">Jaw in which will be searched for touched parts or parts that need a new save.</param>
    /// <param name="infoType">Selects which family of parts to check.</param>
    /// <param name="excludeTheseCurrentlyModifiedParts">Parts that are excluded from the result.</param>
    /// <param name="includeAlreadySavedButNowMissingFiles">Beside the unsaved parts add also already saved parts that are now maybe missing.</param>
    /// <returns>List of <see cref="ToothPart"/> instances requiring resave.</returns>
    List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(IJaw jaw, ConstructionInfoType infoType, IEnumerable<ToothPart> excludeTheseCurrentlyModifiedParts, bool includeAlreadySavedButNowMissingFiles);
}
