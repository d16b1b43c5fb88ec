using SylaNex.ScanImport01.Common;

namespace SylaNex.ScanImport01.Common.Tests
{
    public class FileNamingHelperTests
    {
        [Fact]
        public void NamesTheFilesOfAnImportFromItsId()
        {
            // Every name derives from the import id alone, differing only in suffix and extension.
            Assert.Equal("A1.zip", FileNamingHelper.GetIDEArchiveName("A1"));
            Assert.Equal("A1-iocamera-brivinor.zip", FileNamingHelper.GetIOCameraArchiveName("A1"));
            Assert.Equal("A1-thumbnail.zip", FileNamingHelper.GetThumbnailArchiveName("A1"));
            Assert.Equal("A1.myBrivinorImportInfo", FileNamingHelper.GetMyiTeroWatchFileName("A1"));
        }

        [Fact]
        public void TransformMatrixNameAppendsThePostfixWithoutHyphen()
        {
            Assert.Equal("A1-iocamera-brivinor.matrix4", FileNamingHelper.GetActualUsedTransformMatrixName("A1"));
            // The postfix goes straight after the base name and before the extension, without a
            // hyphen.
            Assert.Equal("A1-iocamera-brivinor_2.matrix4", FileNamingHelper.GetActualUsedTransformMatrixName("A1", "_2"));
        }
    }
}
