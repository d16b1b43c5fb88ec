using System;
using System.Globalization;

namespace Share3DPreviewUploadTool.Common
{
    /// <summary>
    /// Helps with shared 3d preview data, that is independent from any client project
    /// </summary>
    public static class Share3DPreviewContracts
    {
        /// <summary>
        /// Represents the extension used for the file that the server will consume.
        /// </summary>
        public const string PREVIEW_FILE_EXTENSION = ".dentalCADWeb";

        /// <summary>
        /// Represents the extension used for the file that the server will consume that holds all the metadata
        /// </summary>
        public const string PREVIEW_METADATA_FILE_EXTENSION = ".share3dpreviewrequest";

        /// <summary>
        /// Represents the expected format for the request created date
        /// </summary>
        public const string DENTALSHAREHELPER_CREATION_DATE_FORMAT = "yyyyMMddHHmmssfff";

        /// <summary>
        /// Command line argument. The path to a "<see cref="Share3DPreviewRequest"/>" file.
        /// </summary>
        public const string COMMANDLINE_REQUEST_PATH = "Share3DPreviewRequestPath";

        /// <summary>
        /// Command line argument. The target of the upload.
        /// </summary>
        public const string COMMANDLINE_TARGET = "Target";

        /// <summary>
        /// Represents the extension used for the file that Proxy uses to indicate, that the STL file was uploaded to Restorative Cloud.
        /// </summary>
        public const string STATUS_BRIVINOR_RECEIVED_FILE_EXTENSION = ".xml.send2iTero.received";

        /// <summary>
        /// Represents the extension used for the file that Uploader can uses to indicate, that the STL file was uploaded to briviNor Cloud.
        /// </summary>
        public const string STATUS_BRIVINOR_UPLOADED_FILE_EXTENSION = ".xml.send2iTero.uploaded";

        /// <summary>
        /// The separator used for the two internal order Ids.
        /// </summary>
        public const string InternalOrderIdSeparator = "@";

        /// <summary>
        /// Represents the default briviNor Id.
        /// </summary>
        public const string BRIVINOR_ID = "ScanImport01";

        /// <summary>
        /// Represents the date now in a string format: yyyyMMddHHmmssfff
        /// </summary>
        public static string SortableDateTimeNow
        {
            // UTC and the invariant culture keep the text independent of the local time zone and
            // culture. The format always gives 17 digits (year, month, day, hour, minute, second,
            // milliseconds), and the fixed width means string order equals time order.
            get { return DateTime.UtcNow.ToString(DENTALSHAREHELPER_CREATION_DATE_FORMAT, CultureInfo.InvariantCulture); }
        }
    }
}
