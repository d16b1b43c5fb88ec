// Stand-in for the CAD host's ProjectFileXML.ImplantLibraryFavourites: the stored favourite implants (XML).
namespace ProjectFileXML;

public class ImplantLibraryFavourites
{
}
