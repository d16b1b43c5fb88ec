// Stand-in for the CAD host's DentalData.ImplantLibraryType.
namespace DentalData;

public enum ImplantLibraryType
{
    Abutment,
    Abutments,
    Bar,
    CADProsthetic,
    JawBridges,
    ProductionProsthetic,
}
