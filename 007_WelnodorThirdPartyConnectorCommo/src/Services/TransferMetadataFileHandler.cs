/*
 * Reads and writes transfer metadata objects as XML files named "{projectId}-{sortable
 * date}{extension}" in a directory. Loading a directory runs LoadTransferMetadataFromFile on every
 * matching file and returns the results sorted by creation date. CreationDateUtc and FullFileName
 * are XmlIgnore, so they never come from the file. Loading fills them from the file name and path,
 * and saving sets FullFileName once the write succeeds.
 */
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using Welnodor.ThirdPartyConnector.Common.Model;
using log4net;

namespace Welnodor.ThirdPartyConnector.Common.Services;

/// <summary>
/// Handles <see cref="TransferMetadataBase"/>s using the filesystem.
/// </summary>
public class TransferMetadataFileHandler<TMetadata> : ITransferMetadataHandler<TMetadata>
    where TMetadata : TransferMetadataBase
{
    private readonly ILog _logger;
    private readonly string _transferMetadataFileExtension;

    /// <summary>
    /// nameof of a generic type drops its type arguments, so every TMetadata shares the retry id
    /// "TransferMetadataFileHandler".
    /// </summary>
    private const string _transferMetadataLoadRetryId = $"{nameof(TransferMetadataFileHandler<TMetadata>)}";

    /// <summary>
    /// Creates a new handler for the filesystem. Unfortunately access to the  <see cref="TransferMetadataBase.FullFileName"/> MUST be granted from the outside somehow.
    /// </summary>
    public TransferMetadataFileHandler(ILog logger, string transferMetadataFileExtension)
    {
        _logger = logger;
        _transferMetadataFileExtension = transferMetadataFileExtension;

        // The fields are assigned before this check, but an invalid extension throws, so no
        // instance is ever handed out.
        if (!FileUtil.IsValidFileExtension(transferMetadataFileExtension))
        {
            throw new ArgumentException($"'{transferMetadataFileExtension}' is not a valid file extension.", nameof(transferMetadataFileExtension));
        }
    }

    /// <inheritdoc />
    public OpResult<List<TMetadata>> LoadTransferMetadataFromDirectory(string directoryName)
    {
        // A missing directory is not an error: the result is a success with an empty list.
        if (!Directory.Exists(directoryName))
        {
            _logger.Info($"Cannot load any transfer metadata. Directory '{directoryName}' does not exist.");
            return OpResult.FromSuccess(new List<TMetadata>());
        }

        List<TMetadata> loadedMetadata = new();
        try
        {
            // With the extension ".xml", for example, the search pattern is "*.xml".
            var allFiles = Directory.EnumerateFiles(directoryName, $"*{_transferMetadataFileExtension}");
            foreach (var currentFile in allFiles)
            {
                // A file that fails to load returns null and is skipped, so one bad file does not
                // fail the whole directory.
                var transferMetadata = LoadTransferMetadataFromFile(currentFile);
                if (transferMetadata != null)
                {
                    loadedMetadata.Add(transferMetadata);
                }
            }
        }
        catch (DirectoryNotFoundException ex)
        {
            // If the directory disappears during enumeration, it is treated like a missing
            // directory, and any metadata already loaded is discarded.
            _logger.Info($"The directory '{directoryName}' was deleted mid-execution while loading the transfer metadata.", ex);
            return OpResult.FromSuccess(new List<TMetadata>());
        }
        catch (Exception e)
        {
            // Any other exception returns an error, and the partial list is not returned.
            _logger.Error($"An error occurred while loading the transfer metadata from directory '{directoryName}'. The returned data will be incomplete.", e);
            return OpResult.FromError<List<TMetadata>>(e);
        }

        // Sorted ascending by CreationDateUtc, which comes from each file name or, failing that,
        // from the time of loading.
        return OpResult.FromSuccess(loadedMetadata.OrderBy(m => m.CreationDateUtc).ToList());
    }

    /// <inheritdoc />
    public TMetadata? LoadTransferMetadataFromFile(string fullFileName)
    {
        // A relative path is rejected with null rather than an exception.
        if (!Path.IsPathRooted(fullFileName))
        {
            _logger.Error($"Provided file name '{fullFileName}' is not rooted.");
            return null;
        }

        OpResult<TMetadata>? result = null;
        // Up to 5 tries with the value 200 passed as the delay. ThrowFirstError turns a failed
        // deserialization into an exception so the helper counts that try as failed. The captured
        // result holds the outcome of the last try.
        var execResult = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() =>
        {
            result = XmlHelper.DeserializeFromXml<TMetadata>(fullFileName);
            if (!result.Success)
            {
                result.ThrowFirstError();
            }
        }, _transferMetadataLoadRetryId, 5, 200);

        if (!execResult.Success)
        {
            _logger.Error($"Could not load transfer metadata file '{fullFileName}'. {execResult.Errors?.FirstOrDefault()}");
            return null;
        }

        // Covers the case where the helper reports success but no successful result was captured.
        if (result == null || !result.Success)
        {
            _logger.Error($"Could not load transfer metadata file '{fullFileName}'. Number of tries exceeded.");
            return null;
        }

        var data = result.Result;

        //If we cannot set the creation date from the filename we will use current time instead.
        if (!SortableDateFileNameHelper.TryExtractCreationDate(Path.GetFileName(fullFileName), out var creationDate))
        {
            creationDate = DateTime.UtcNow;
        }

        // Both properties are XmlIgnore, so they must be set here after deserialization.
        data.CreationDateUtc = creationDate;
        data.FullFileName = fullFileName;

        return data;
    }

    /// <inheritdoc />
    public OpResult<string> SaveTransferMetadata(TMetadata metadata, string targetDir, string projectId)
    {
        // fileName starts as null. If GetTransferMetadataFileName throws (for example on a blank
        // projectId), the error message has no file name.
        string fileName = null!;
        try
        {
            fileName = Path.Join(targetDir, GetTransferMetadataFileName(projectId, metadata.CreationDateUtc));
            var res = XmlHelper.SerializeToXml(fileName, metadata);

            if (!res.Success)
            {
                return OpResult.FromError<string>(res.Errors);
            }

            // FullFileName is updated only after the XML write succeeds.
            metadata.FullFileName = fileName;
            return OpResult.FromSuccess(fileName);
        }
        catch (Exception e)
        {
            return OpResult.FromError<string>(new Exception($"An error occurred why storing transfermetadata to file {fileName}", e));
        }
    }

    /// <inheritdoc />
    public string GetTransferMetadataFileName(string projectId, DateTime date)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectId);

        // With projectId "P1" and extension ".xml", the result is "P1-" plus the sortable date
        // string plus ".xml".
        return $"{projectId}-{date.GetDateAsSortableString()}{_transferMetadataFileExtension}";
    }
}
