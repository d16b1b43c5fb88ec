// Stand-in for the CAD host's DentalData.LibraryServices.ILibraryMeshService.
namespace DentalData.LibraryServices;

public interface ILibraryMeshService
{
}
