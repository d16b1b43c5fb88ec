using System.Runtime.Serialization;
using Share3DPreviewUploadTool.Common.DataContracts;

namespace Share3DPreviewUploadTool.Common.DataContracts
{
    /// <summary>
    /// Only DataMember properties are serialized. The Name values fix the wire names, so renaming a
    /// property does not change the contract, but changing a Name does. ApplicationInfo's wire name
    /// follows nameof, so it changes if the type is renamed.
    /// </summary>
    [DataContract]
    public class UploadFileToiTeroRequest
    {
        [DataMember(Name = "FileUploadPath")]
        public string FileUploadPath { get; set; }

        [DataMember(Name = "ProjectGUID")]
        public string ProjectGUID { get; set; }

        /// <summary>
        /// The created order id.
        /// </summary>
        [DataMember(Name = "OrderId")]
        public int OrderId { get; set; }

        [DataMember(Name = "DesignId")]
        public string DesignId { get; set; }

        [DataMember(Name = "DesignPreviewId")]
        public string DesignPreviewId { get; set; }

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "FileHash")]
        public string FileHash { get; set; }

        /// <summary>
        /// This is ulong, like Share3DPreviewRequest.UploadSizeBytes, so a size copied across is
        /// not narrowed.
        /// </summary>
        [DataMember(Name = "FileLength")]
        public ulong FileLength { get; set; }

        /// <summary>
        /// Ist ein Schlüssel, der zur Übertragung des Datensatzes zwischen den beteiligten Anwendungen verwendet wird. Der Inhalt des Schlüssels erfüllt keinen fachlichen Zweck.
        /// </summary>
        [DataMember(Name = "ImportedOrderId ")]
        public string ImportedOrderId { get; set; }

        [DataMember(Name = "CheckData")]
        public string CheckData { get; set; }

        [DataMember(Name = "LoggedInUserHash")]
        public string LoggedInUserHash { get; set; }

        /// <summary>
        /// Contains information about the application that has created the upload
        /// </summary>
        [DataMember(Name = nameof(ApplicationInfo))]
        public ApplicationInfo ApplicationInfo { get; set; }
    }
}
