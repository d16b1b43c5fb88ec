using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using Welnodor.ThirdPartyConnector.Common.Model;
using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.Services;

/// <summary>
///  The file handler is responsible for managing CaseStateMessages
/// </summary>
public class CaseStateMessageFileHandler : ICaseStateMessageHandler
{
    private readonly ILogger<CaseStateMessageFileHandler> _logger;
    private readonly CaseStateMessageFileHandlerConfiguration _configuration;

    /// <summary>
    /// Creates  an instance of this class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="configuration"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public CaseStateMessageFileHandler(ILogger<CaseStateMessageFileHandler> logger,
        CaseStateMessageFileHandlerConfiguration configuration)
        {
            // The configuration is checked once here. File names and paths built later rely on a
            // non-blank rooted directory and a valid extension.
            if (string.IsNullOrWhiteSpace(configuration.MessageDirectory))
            {
                throw new ArgumentException("Message directory must not be null or whitespace.", nameof(configuration.MessageDirectory));
            }

            if (!Path.IsPathRooted(configuration.MessageDirectory))
            {
                throw new ArgumentException("Message directory must be a rooted path.", nameof(configuration.MessageDirectory));
            }

            if (!FileUtil.IsValidFileExtension(configuration.MessageFileExtension))
            {
                throw new ArgumentException($"'{configuration.MessageFileExtension}' is not a valid file extension.", nameof(configuration.MessageFileExtension));
            }


            _logger = logger;
            _configuration = configuration;

        }


    /// <summary>
    /// Returns a guaranteed unique filename for the current case state message with consideration given to the case state message time.
    /// The general format is {caseId}-{caseStateMessageTime}-{optional messageId}
    /// </summary>
    /// <param name="caseId">The internal case Id provided by the remote system. This is the id the remote system responds to.</param>
    /// <param name="caseStateMessageTime">The point in time when the case state message was issued. Is being used for the construction of a unique filename to be fully aware if which file might have gotten out of sync.</param>
    /// <param name="messageId">An optional unique id given for each message in case the client wants to respond on a specific message.</param>
    /// <returns>The name of the file the message should be stored in. Contains the file extension</returns>
    internal string GetCaseStateMessageFileName(string caseId, DateTime caseStateMessageTime, string? messageId = null)
    {
        // When EnforceMessageIdInCaseMessageFile is set, a missing id throws instead of producing
        // a name without the id part.
        ArgumentException.ThrowIfNullOrWhiteSpace(caseId);
        if (_configuration.EnforceMessageIdInCaseMessageFile)
        {
            ArgumentNullException.ThrowIfNull(messageId);
        }

        // Example: case "A1" with an id gives "A1-<sortable time>-<id><ext>". Without an id, the
        // last dash segment is left out.
        var messageIdExtension = messageId == null ? "" : $"-{messageId}";
        return $"{caseId}-{caseStateMessageTime.GetDateAsSortableString()}{messageIdExtension}{_configuration.MessageFileExtension}";
    }

    /// <summary>
    /// Adds a new CaseStateMessage to the filesystem.
    /// </summary>
    /// <param name="caseStateMessage"></param>
    /// <returns></returns>
    public OpResult AddCaseStateMessage(CaseStateMessageInfo caseStateMessage)
    {
        // A null CaseStateMessageId becomes a null messageId. A blank CaseId or an enforced
        // missing id throws here, before the try block, so the exception reaches the caller rather
        // than becoming an error result.
        var fileName = GetCaseStateMessageFileName(caseStateMessage.CaseId, caseStateMessage.CaseStateMessageTime, caseStateMessage.CaseStateMessageId?.ToString());
        var fullFileName = Path.Join(_configuration.MessageDirectory, fileName);

        try
        {
            var res = XmlHelper.SerializeToXml(fullFileName, caseStateMessage);
            // A failed serialization result is returned unchanged, and only its first error is
            // logged.
            if (!res.Success)
            {
                _logger.LogError("Could not write case state message to file '{caseStateMessageInfoFilePath}'. {exception}", fullFileName, res.Errors.FirstOrDefault());
                return res;
            }

            _logger.LogInformation("Successfully written case state message to file '{caseStateMessageInfoFilePath}'.", fullFileName);

            return OpResult.FromSuccess();
        }
        catch (Exception e)
        {
            // Exceptions from serialization become an error result instead of being rethrown.
            _logger.LogError("Could not write case state message to file '{caseStateMessageInfoFilePath}'. {exception}", fullFileName, e);
            return OpResult.FromError(e);
        }
    }
}
