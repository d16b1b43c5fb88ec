namespace SylaNex.ScanImport01.Common
{
    public class FileNamingHelper
    {
        public static string GetIDEArchiveName(string id) => id + ".zip";
        public static string GetIOCameraArchiveName(string id) =>id + "-" + Constants.PostfixIOCamera + ".zip";
        public static string GetThumbnailArchiveName(string id) =>id + "-" + Constants.PostfixThumbnails + ".zip";
        public static string GetMyiTeroWatchFileName(string id) => id + Constants.MyiTeroWatchFileExtension;
        /// <summary>
        /// The postfix is appended unchanged, with no hyphen: id "A1" and postfix "_2" give
        /// "A1-iocamera-brivinor_2.matrix4".
        /// </summary>
        public static string GetActualUsedTransformMatrixName(string id, string postfix = "") => $"{id}-{Constants.PostfixIOCamera}{postfix}.matrix4";
    }
}
