/*
 * Holds fixed name fragments and file extensions that naming helpers join to an ID to build
 * archive, watch and matrix file names.
 */
namespace SylaNex.ScanImport01.Common
{
    public sealed class Constants
    {
        /// <summary>
        /// Joined after a hyphen in both the camera archive name and the matrix name.
        /// </summary>
        public static readonly string PostfixIOCamera = "iocamera-brivinor";
        public static readonly string PostfixThumbnails = "thumbnail";
        public static readonly string MyiTeroUploadFileExtension = ".share3dPreviewUploadInfo";
        public static readonly string MyiTeroWatchFileExtension = ".myBrivinorImportInfo";
        public static readonly string MyiTeroCaseStateMessageExtension = ".myBrivinorCaseMessageInfo";
    }
}
