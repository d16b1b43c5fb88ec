// Stand-in for the CAD host's DentalData.ImplantLibraryType.
namespace DentalData;

public enum ImplantLibraryType
{
    other,
    natural,
    mini,
    implantPlanning,
    zirconDisc,
    abutmentBlankHolderLibrary,
    Abutment,
    Abutments,
    Bar,
    CADProsthetic,
    JawBridges,
    ProductionProsthetic,
}
