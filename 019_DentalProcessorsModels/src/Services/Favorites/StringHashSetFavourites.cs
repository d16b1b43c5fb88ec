/*
 * XML-serialized favorites record holding favorite keys as a string set plus the
 * show-only-favorites flag.
 */
using welnodor;
using ProjectFileXML;

namespace DentalProcessors.Models.Services.Favorites;

[GenerateXmlSerializerInclude]
public class StringHashSetFavourites : LibraryFavourites
{
    public HashSet<string> Favourites { get; } = [];
    public bool ShowFavouritesOnly { get; set; }
}
