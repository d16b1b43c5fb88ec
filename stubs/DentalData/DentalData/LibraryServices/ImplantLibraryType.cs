// Stand-in for the CAD host's DentalData.LibraryServices.ImplantLibraryType.
namespace DentalData.LibraryServices;

public enum ImplantLibraryType
{
    Abutment,
    Abutments,
    Bar,
    CADProsthetic,
    JawBridges,
    ProductionProsthetic,
}
