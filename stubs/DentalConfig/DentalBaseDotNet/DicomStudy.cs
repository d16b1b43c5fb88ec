// Stand-in for the CAD host's DentalBaseDotNet.DicomStudy: a study of a DICOM patient entry.
namespace DentalBaseDotNet
{
    public class DicomStudy
    {
        public string Description { get; set; }
        public string AccessionNumber { get; set; }
        public DateTime? DateTime { get; set; }
        public List<DicomSeries> Series { get; set; } = new List<DicomSeries>();
    }
}
