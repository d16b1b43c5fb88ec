// Stand-in for the CAD host's DentalData.ImplantLibraryType (kinds of implant library).
namespace DentalData
{
    public enum ImplantLibraryType
    {
        other,
        natural,
        mini,
        implantPlanning,
        zirconDisc,
        abutmentBlankHolderLibrary
    }
}
