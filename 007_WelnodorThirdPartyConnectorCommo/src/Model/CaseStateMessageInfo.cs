using System.Xml.Serialization;

namespace Welnodor.ThirdPartyConnector.Common.Model;

/// <summary>
/// Holds the meta data being transfered from ScanTransfer to DsCoreConnector
/// </summary>
[welnodor.GenerateXmlSerializerInclude]
public class CaseStateMessageInfo
{
    /// <summary>
    /// Returns whether the field <see cref="RawData"/> is not null or empty.
    /// </summary>
    [XmlIgnore]
    public bool RawDataSpecified => !string.IsNullOrEmpty(RawData);

    /// <summary>
    /// Raw data recieved along the case state message.
    /// </summary>
    public string RawData { get; set; } = string.Empty;

    /// <summary>
    /// The current case state of the case being handled.
    /// </summary>
    public string CaseState { get; set; } = string.Empty;

    /// <summary>
    /// The unique ID of the case being handled. Used for correlation with other case data.
    /// </summary>
    public string CaseId { get; set; } = string.Empty;

    /// <summary>
    /// The creation date of the case state message.
    /// </summary>
    public DateTime CaseStateMessageTime { get; set; }

    /// <summary>
    /// A unique ID for each individual message of this type. Used for correlation with other messages.
    /// </summary>
    public Guid? CaseStateMessageId { get; set; }

    /// <summary>
    /// Returns whether the field <see cref="CaseStateMessageId"/> is not null.
    /// </summary>
    [XmlIgnore]
    public bool CaseStateMessageIdSpecified => CaseStateMessageId != null;

    /// <summary>
    /// An optional unique ID of another message which was received earlier. Used for correlation with other messages.
    /// </summary>
    public Guid? ReplyToCaseStateMessage { get; set; }

    /// <summary>
    /// Returns whether the field <see cref="ReplyToCaseStateMessage"/> is not null.
    /// </summary>
    [XmlIgnore]
    public bool ReplyToCaseStateMessageSpecified => ReplyToCaseStateMessage != null;

    /// <summary>
    /// Optional note to be sent.
    /// </summary>
    public string Note { get; set; } = string.Empty;

    /// <summary>
    /// Returns whether the field <see cref="Note"/> is not null or empty.
    /// </summary>
    [XmlIgnore]
    public bool NoteSpecified => !string.IsNullOrEmpty(Note);
}
