/*
 * Loads and saves library favorites for one favorite type, using a store keyed by that type's
 * LibraryKey. Loading marks each model item by its key and restores the show-only-favorites flag.
 * Saving rebuilds the stored key set from the model's flags and persists it.
 */
using DentalData;
using DentalConfig.ComponentModel;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services.Favorites;

namespace DentalProcessors.Models.Services.Favorites;

public class LibraryFavoritesService<TLibraryFavourite> : ILibraryFavoritesService<TLibraryFavourite>
    where TLibraryFavourite : ILibraryFavorite
{
    internal StringHashSetLibraryFavorites LibraryFavorites { get; } = new(TLibraryFavourite.LibraryKey);

    public void LoadAndApplyFavorites(
        ILibraryFavoriteSelectionModel<TLibraryFavourite> model,
        IEnumerable<TLibraryFavourite> itemsRequiredToBeFavoritesToSetShowOnlyFavoritesTrue,
        Func<string, string> backwardCompatibilityConverter = null)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        ArgumentNullException.ThrowIfNull(model.FavoritableItems, nameof(model.FavoritableItems));

        LibraryFavorites.LoadLibraryFavorites();
        var favorites = LibraryFavorites.XMLFavorites.Favourites;
        if (backwardCompatibilityConverter != null)
        {
            // The converter only remaps the loaded keys used for matching here; the stored set
            // itself is not changed.
            favorites = favorites.Select(backwardCompatibilityConverter).ToHashSet();
        }

        foreach (var item in model.FavoritableItems)
        {
            item.IsFavorite = favorites.Contains(item.FavoriteKey);
        }

        // The saved flag takes effect only if every required item is a favorite. An empty required
        // list counts as satisfied.
        var showOnlyFavorites = LibraryFavorites.XMLFavorites.ShowFavouritesOnly
                                && itemsRequiredToBeFavoritesToSetShowOnlyFavoritesTrue.All(item => item.IsFavorite);
        model.Set(x => x.ShowOnlyFavorites, showOnlyFavorites);
    }

    public void SaveFavorites(ILibraryFavoriteSelectionModel<TLibraryFavourite> model)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        ArgumentNullException.ThrowIfNull(model.FavoritableItems, nameof(model.FavoritableItems));

        // The set is cleared in place and refilled, so items no longer marked are dropped; it must
        // already have been loaded.
        var favorites = LibraryFavorites.XMLFavorites?.Favourites!;
        ArgumentNullException.ThrowIfNull(favorites, "favourites");
        favorites.Clear();

        foreach (var item in model.FavoritableItems)
        {
            if (item.IsFavorite)
            {
                favorites.Add(item.FavoriteKey);
            }
        }

        if (LibraryFavorites.XMLFavorites is not null)
        {
            LibraryFavorites.XMLFavorites.ShowFavouritesOnly = model.ShowOnlyFavorites;
        }

        LibraryFavorites.SaveLibraryFavorites();
    }
}
