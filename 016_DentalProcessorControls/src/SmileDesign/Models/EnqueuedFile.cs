using System.IO;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// A file handed to the smile design to load, with the role it is to be loaded as.
    /// </summary>
    public class EnqueuedFile
    {
        public enum ImageType
        {
            None,
            Smile,
            Retracted
        }

        public FileInfo FileInfo { get; set; }

        public ImageType LoadAsImageType { get; set; }

        public EnqueuedFile(FileInfo fileInfo, ImageType loadAsImageType = ImageType.None)
        {
            FileInfo = fileInfo;
            LoadAsImageType = loadAsImageType;
        }
    }
}
