/*
 * Declares a favorite flag and key for each library item.
 */
namespace DentalProcessors.Models.Interface.Services.Favorites;

public interface ILibraryFavorite
{
    bool IsFavorite { get; set; }
    string FavoriteKey { get; }
    /// <summary>
    /// Because it is static abstract, each implementing type supplies its own key, readable only
    /// through a generic parameter constrained to this interface.
    /// </summary>
    static abstract string LibraryKey { get; }
}
