using SylaNex.Import.Common;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// A exception that is thrown if the import is currently resolving a conflict for another case
/// and is therefore incapable to wait for user input while the other conflict is still unresolved. 
/// The import should be aborted without saving the case after this exception so that all resources are freed up.
/// </summary>
public class DSCoreParallelImportConflictResolutionException : DSCoreImportException
{
    public ImportState ImportState { get; }

    /// <summary>
    /// Fatal is used unless the caller passes another state; the value is only stored here.
    /// </summary>
    public DSCoreParallelImportConflictResolutionException(ImportState errorState = ImportState.Fatal) 
        : base($"Cannot request user input on case import because a different case currently gets resolved.")
    {
        ImportState = errorState;
    }
}
