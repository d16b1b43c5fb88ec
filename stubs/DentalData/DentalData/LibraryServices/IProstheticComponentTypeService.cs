// Stand-in for the CAD host's DentalData.LibraryServices.IProstheticComponentTypeService.
namespace DentalData.LibraryServices;

public interface IProstheticComponentTypeService
{
}
