namespace Welnodor.ThirdPartyConnector.Common.Model;

/// <summary>
/// The CaseStateMessageFileHandler constructor requires MessageDirectory to be a non-blank rooted
/// path and MessageFileExtension to be a valid extension. The empty defaults fail those checks.
/// </summary>
public class CaseStateMessageFileHandlerConfiguration
{
    /// <summary>
    /// Specifies where the case state messages should be persisted on the local filesystem.
    /// </summary>
    public string MessageDirectory { get; set; } = string.Empty;

    /// <summary>
    /// The file extension of the file which should be used to persist the case state message.
    /// </summary>
    public string MessageFileExtension { get; set; } = string.Empty;

    /// <summary>
    /// Specifies whether the <see cref="CaseStateMessageInfo.CaseStateMessageId"/>
    /// must be specified when calling <see cref="ICaseStateMessageHandler.AddCaseStateMessage"/>.
    /// </summary>
    public bool EnforceMessageIdInCaseMessageFile { get; set; }
}
