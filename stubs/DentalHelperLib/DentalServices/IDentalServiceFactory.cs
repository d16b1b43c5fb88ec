// Stand-in for the CAD host's DentalServices.IDentalServiceFactory: creates the clients of the online services.
namespace DentalServices;

public interface IDentalServiceFactory
{
    ISmilePhotoService CreateSmilePhotoService();

    ISmileVidService CreateSmileVidService();
}
