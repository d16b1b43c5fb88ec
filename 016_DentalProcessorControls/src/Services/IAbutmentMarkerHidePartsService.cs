using DentalData;
using DentalProcessors.Models;

namespace DentalProcessors.Models.Interface.Services
{
    /// <summary>
    /// Hides the parts of the abutment marker processor that no tooth needs any more.
    /// </summary>
    public interface IAbutmentMarkerHidePartsService
    {
        void HideScanMarkerIfNotNeededAnymore(ToothPart scan, AbutmentMarkerProcessor processor);
    }
}
