// Stand-in for the CAD host's DentalData.LibraryServices.IAbutmentBottomService.
using DentalBaseDotNet;

namespace DentalData.LibraryServices;

public interface IAbutmentBottomService
{
    void AbutmentSupportSegmentBorders(ToothPart abutmentSupport, Vec3 axisOcclusal);
}
