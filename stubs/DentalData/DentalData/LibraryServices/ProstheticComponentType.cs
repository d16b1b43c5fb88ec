// Stand-in for the CAD host's DentalData.LibraryServices.ProstheticComponentType.
namespace DentalData.LibraryServices;

public enum ProstheticComponentType
{
    AbutmentBlank,
    PrefabricatedAbutment,
    CustomPrefabricatedAbutment,
    ConnectionPart,
    TiBaseTypeAbutment,
    StockComponent,
}
