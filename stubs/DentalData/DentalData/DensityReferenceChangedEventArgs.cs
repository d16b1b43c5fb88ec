// Stand-in for the CAD host's DentalData.DensityReferenceChangedEventArgs: which density reference of DICOM data changed.
namespace DentalData;

public class DensityReferenceChangedEventArgs : EventArgs
{
    public DensityReferenceType ChangedReference { get; set; }
}
