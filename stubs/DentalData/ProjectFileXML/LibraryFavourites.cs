// Stand-in for the CAD host's ProjectFileXML.LibraryFavourites.
namespace ProjectFileXML;

public class LibraryFavourites
{
}
