using System.Linq;
using Share3DPreviewUploadTool.Common.DataContracts;

namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Represents a request to share a 3d preview.
    /// </summary>
    public class Share3DPreviewRequest
    {
        /// <summary>
        ///  Performs project-internal actions in straightArch-Client
        /// </summary>
        public string ProjectGuid { get; set; }

        /// <summary>
        ///  Performs project-internal actions in straightArch-Client
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The unique name of the finished design of the project that will be attached to the order id.
        /// </summary>
        public string DesignId { get; set; }

        /// <summary>
        /// The unique name of the design preview of the project that will be attached to the order id.
        /// </summary>
        public string DesignPreviewId { get; set; }

        /// <summary>
        /// The upload data hash.
        /// </summary>
        public string UploadHash { get; set; }

        /// <summary>
        /// Performs project-internal actions in straightArch-Client
        /// </summary>
        public string LastWriteDate { get; set; }

        /// <summary>
        /// The size of the upload.
        /// </summary>
        public ulong UploadSizeBytes { get; set; }

        /// <summary>
        /// The GR_ORDER_ID.
        /// </summary>
        public string ImportedOrderId { get; set; }

        /// <summary>
        /// The path to the 3d preview.
        /// </summary>
        public string Share3DPreviewPath { get; set; }

        /// <summary>
        /// The hash of the logged in user on the site.
        /// </summary>
        public string LoggedInUserHash { get; set; }

        /// <summary>
        /// The check data, that upload was intended and from the straightARCH-Client.
        /// </summary>
        public string CheckData { get; set; }

        /// <summary>
        /// Contains information about the application that has created the upload
        /// </summary>
        public ApplicationInfo CreatedByApplication { get; set; }
    }
}
