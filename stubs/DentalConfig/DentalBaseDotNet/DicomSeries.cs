// Stand-in for the CAD host's DentalBaseDotNet.DicomSeries: an image series of a DICOM study.
namespace DentalBaseDotNet
{
    public class DicomSeries
    {
        public string UID { get; set; }
        public string Description { get; set; }
        public string Modality { get; set; }
        public string ImageType { get; set; }
        public int ImageCount { get; set; }
        public DateTime? DateTime { get; set; }
    }
}
