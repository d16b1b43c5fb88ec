// Stand-in for the CAD host's DentalData.IImplantLibraryEntry.
namespace DentalData;

public interface IImplantLibraryEntry
{
    string Keyword { get; }
    string DisplayInformation { get; }
    System.Drawing.Color? ReferenceColor { get; }
}
