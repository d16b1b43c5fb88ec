// Stand-in for the CAD host's DentalConfig.GenericLibrary.IImplantLibraryEntry: one entry of an implant library.
namespace DentalConfig.GenericLibrary;

public interface IImplantLibraryEntry
{
    string Keyword { get; }

    string DisplayInformation { get; }
}
