// Stand-in for the CAD host's DentalProcessors.Helpers.DicomInformationItem: one caption and value of DICOM patient, study or series information.
namespace DentalProcessors.Helpers
{
    public class DicomInformationItem
    {
        public DicomInformationItem(string caption, string value)
        {
            Caption = caption;
            Value = value;
        }

        public string Caption { get; }

        public string Value { get; }

        public bool IncognitoBlurActive { get; set; }
    }
}
