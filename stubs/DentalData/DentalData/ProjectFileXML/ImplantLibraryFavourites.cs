// Stand-in for the CAD host's DentalData.ProjectFileXML.ImplantLibraryFavourites: the stored favourite implants (XML).
namespace DentalData;

public partial class ProjectFileXML
{
    public class ImplantLibraryFavourites
    {
    }
}
