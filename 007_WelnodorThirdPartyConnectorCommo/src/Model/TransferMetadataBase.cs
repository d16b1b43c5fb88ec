using System.Xml.Serialization;

namespace Welnodor.ThirdPartyConnector.Common.Model
{
    /// <summary>
    /// Represents metadata to a transfer
    /// </summary>
    public abstract class TransferMetadataBase
    {
        /// <summary>
        /// Creation date of this entity
        /// </summary>
        [XmlIgnore]
        public DateTime CreationDateUtc { get; set; }

        /// <summary>
        /// The direction of the message, is being set by welnodor.
        /// </summary>
        public virtual MessageDirection MessageDirection { get; set; }

        /// <summary>
        /// Case state message info for sending/retrieving case state messages between scantransfer and client systems
        /// </summary>
        public CaseStateMessageInfo? CaseStateMessageInfo { get; set; }

        /// <summary>
        /// Returns whether the field <see cref="CaseStateMessageInfo"/> is not null.
        /// </summary>
        [XmlIgnore]
        public bool CaseStateMessageInfoSpecified => CaseStateMessageInfo != null;

        /// <summary>
        /// Path to the file this metadata object originates from. Empty if it was not loaded from a file.
        /// </summary>
        [XmlIgnore]
        public string FullFileName { get; set; } = string.Empty;
    }
}
