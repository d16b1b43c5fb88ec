/*
 * Binds a favorites store to one library key, which names both the XML file and its root element;
 * for key "X" the file is "X.xml". A blank key is rejected.
 */
using DentalData;

namespace DentalProcessors.Models.Services.Favorites;

public sealed class StringHashSetLibraryFavorites : LibraryFavorites<StringHashSetFavourites>
{
    public StringHashSetLibraryFavorites(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentNullException(nameof(key));
        }

        this.FileName = $"{key}.xml";
        this.XMLRoot = key;
    }

    protected override string FileName { get; }
    protected override string XMLRoot { get; }
}
