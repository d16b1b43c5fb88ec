// Stand-in for the CAD host's DentalProcessors.Helpers.DicomDataProvider: lists the DICOM tags of a patient, study or series (no DICOM tags are read here, so the lists are empty).
using DentalBaseDotNet;

namespace DentalProcessors.Helpers
{
    public class DicomDataProvider
    {
        public IEnumerable<DicomInformationItem> GetAllAvailableDicomFileInformationPatient(DicomPatient patient) => new List<DicomInformationItem>();

        public IEnumerable<DicomInformationItem> GetAllAvailableDicomFileInformationStudy(DicomStudy study) => new List<DicomInformationItem>();

        public IEnumerable<DicomInformationItem> GetAllAvailableDicomFileInformationSeries(DicomSeries series) => new List<DicomInformationItem>();

        public IEnumerable<DicomInformationItem> GetAdditionalDicomFileInformationPatient(DicomPatient patient) => new List<DicomInformationItem>();

        public IEnumerable<DicomInformationItem> GetAdditionalDicomFileInformationStudy(DicomStudy study) => new List<DicomInformationItem>();

        public IEnumerable<DicomInformationItem> GetAdditionalDicomFileInformationSeries(DicomSeries series) => new List<DicomInformationItem>();
    }
}
