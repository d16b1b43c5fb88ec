// Stand-in for the CAD host's DentalData.LibraryServices.IImplantLibraryEntry.
namespace DentalData.LibraryServices;

public interface IImplantLibraryEntry
{
    string DisplayInformation { get; }
}
