// Stand-in for the CAD host's DentalData.LibraryServices.IAbutmentBottomService.
namespace DentalData.LibraryServices;

public interface IAbutmentBottomService
{
}
