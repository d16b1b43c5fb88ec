// Stand-in for the CAD host's DentalData.ImplantLibraryTypeList.
namespace DentalData
{
    public class ImplantLibraryTypeList : List<ImplantLibraryType>
    {
    }
}
