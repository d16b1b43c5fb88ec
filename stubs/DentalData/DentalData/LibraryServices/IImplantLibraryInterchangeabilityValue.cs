// Stand-in for the CAD host's DentalData.LibraryServices.IImplantLibraryInterchangeabilityValue<T>, how far one library entry can replace another.
namespace DentalData.LibraryServices;

public interface IImplantLibraryInterchangeabilityValue<T>
{
    T Left { get; }
    T Right { get; }
}
