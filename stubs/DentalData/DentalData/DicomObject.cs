// Stand-in for the CAD host's DentalData.DicomObject, a viewer object made from DICOM data.
using DentalBaseDotNet;

namespace DentalData
{
    public class DicomObject : ViewerObject
    {
        public bool UseStippleAlpha { get; set; }
    }
}
