#nullable enable
using System.Collections.Generic;
using DentalConfig.ComponentModel;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.Services.Favorites;
using System.Linq;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// Holds the supplier, connection and platform size choice for one tooth. It stores no
    /// selection of its own; each one lives in the FilteringModel that was passed in.
    /// </summary>
    public class ImplantConnectionSelectionModel : NotifyPropertyChangedBase, ILibraryFavoriteSelectionModel<ImplantConnectionModel>
    {
        public ImplantConnectionSelectionModel(IReadOnlyCollection<ImplantSupplierModel> suppliers,
                                               FilteringModel filteringModel)
        {
            Suppliers = suppliers;
            FilteringModel = filteringModel;
        }

        /// <summary>
        /// Null until someone assigns it after construction. The ImplantPartsSelectionForToothModel
        /// constructor does not set it.
        /// </summary>
        public ImplantPartsSelectionForToothModel? ParentModel { get; set; }

        /// <summary>
        /// Changing the supplier does not clear SelectedConnection or SelectedPlatformSize. A
        /// connection from the previous supplier can stay selected.
        /// </summary>
        public ImplantSupplierModel? SelectedSupplier
        {
            // We bind to the Filtering model in order to reuse it and the behavior it has when filtering
            get => FilteringModel.SelectedImplantSupplier;
            set
            {
                // The write goes to FilteringModel first, so any other model that holds the same
                // FilteringModel sees it. After that, this model raises its own notification.
                FilteringModel.Set(model => model.SelectedImplantSupplier, value);
                OnPropertyChanged();
            }
        }
        public ImplantConnectionModel? SelectedConnection
        {
            // We bind to the Filtering model in order to reuse it and the behavior it has when filtering
            // We do not filter for connections, but by the ConnectionID which the connections reference
            get => FilteringModel.SelectedImplantConnection;
            set
            {
                FilteringModel.Set(model => model.SelectedImplantConnection, value);
                OnPropertyChanged();
            }
        }
        public ImplantConnectionPlatformSizeModel? SelectedPlatformSize
        {
            // We bind to the Filtering model in order to reuse it and the behavior it has when filtering
            // We do not filter for connections, but by the ConnectionID which the connections reference
            get => FilteringModel.SelectedPlatformSize;
            set
            {
                FilteringModel.Set(model => model.SelectedPlatformSize, value);
                OnPropertyChanged();
            }
        }
        public IReadOnlyCollection<ImplantSupplierModel> Suppliers { get; }
        public FilteringModel FilteringModel { get; }
        public bool IsSelectionOngoing { get; set; }
        public bool ShowOnlyFavorites { get; set; }
        /// <summary>
        /// Re-flattened on every access. A connection listed under two suppliers appears twice.
        /// </summary>
        public IEnumerable<ImplantConnectionModel> FavoritableItems => Suppliers.SelectMany(s => s.Connections);
    }
}
