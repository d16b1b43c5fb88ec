// Stand-in for the CAD host's DentalBaseDotNet.DicomPatient: a patient entry of a DICOM directory.
namespace DentalBaseDotNet
{
    public class DicomPatient
    {
        public string PatientName { get; set; }
        public string ID { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Sex { get; set; }
        public List<DicomStudy> Studies { get; set; } = new List<DicomStudy>();
    }
}
