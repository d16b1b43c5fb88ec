// Stand-in for the CAD host's DentalData.LibraryServices.IImplantLibraryCompatibilityService, which tells how far library entries can replace each other.
namespace DentalData.LibraryServices;

public interface IImplantLibraryCompatibilityService
{
    IImplantLibraryInterchangeabilityValue<ImplantConfig> AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(ImplantConfig left, ImplantConfig right);
}
