/*
 * Describes one implant connection offered by a supplier: display names, image file names, its ID
 * and the platform sizes it comes in, and lets it be marked as a favorite through
 * ILibraryFavorite. Every value is fixed by the constructor, and only IsFavorite can change
 * afterwards. ImplantConnectionSelectionModel offers these connections for favoriting by
 * flattening every supplier's Connections.
 */
#nullable enable
using System.Collections.Generic;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalConfig.ComponentModel;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public class ImplantConnectionModel : NotifyPropertyChangedBase, ILibraryFavorite
    {
        /// <summary>
        /// The empty-array initializer is replaced by the constructor, so after construction this
        /// holds whatever collection the caller passed.
        /// </summary>
        public IReadOnlyCollection<ImplantConnectionPlatformSizeModel> PlatformSizes { get; } = System.Array.Empty<ImplantConnectionPlatformSizeModel>();

        public ImplantConnectionModel(string supplierDisplayName,
                                      string supplierLogoFileName,
                                      string connectionDisplayName,
                                      string connectionPreviewFileName,
                                      string connectionID,
                                      IReadOnlyCollection<ImplantConnectionPlatformSizeModel> platformSizes)
        {
            SupplierDisplayName = supplierDisplayName;
            SupplierLogoFileName = supplierLogoFileName;
            ConnectionDisplayName = connectionDisplayName;
            ConnectionPreviewFileName = connectionPreviewFileName;
            ConnectionID = connectionID;
            PlatformSizes = platformSizes;
        }

        public string SupplierDisplayName { get; }
        public string SupplierLogoFileName { get; }
        // Note: Connection can either be name, or something else
        public string ConnectionDisplayName { get; }
        public string ConnectionPreviewFileName { get; }
        public string ConnectionID { get; }

        public bool IsFavorite { get; set; }
        /// <summary>
        /// Favorites are keyed by ConnectionID, so two connections with the same ID share one
        /// favorite entry.
        /// </summary>
        public string FavoriteKey => this.ConnectionID;
        /// <summary>
        /// Connection favorites are kept under this key, apart from the component system favorites.
        /// </summary>
        public static string LibraryKey => "ImplantConnectionFavourites";
    }
}
