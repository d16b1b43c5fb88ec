namespace DentalProcessors.Models.Interface.Services.Favorites;

/// <summary>
/// The constraint to ILibraryFavorite makes the static key reachable as
/// TLibraryFavourite.LibraryKey.
/// </summary>
public interface ILibraryFavoritesService<TLibraryFavourite> where TLibraryFavourite : ILibraryFavorite
{
    /// <summary>
    /// Loads favorites and applies them to the given selection model.
    /// </summary>
    void LoadAndApplyFavorites(ILibraryFavoriteSelectionModel<TLibraryFavourite> model, IEnumerable<TLibraryFavourite> itemsRequiredToBeFavoritesToSetShowOnlyFavoritesTrue, Func<string,string>? backwardCompatibilityConverter = null);

    void SaveFavorites(ILibraryFavoriteSelectionModel<TLibraryFavourite> model);
}
