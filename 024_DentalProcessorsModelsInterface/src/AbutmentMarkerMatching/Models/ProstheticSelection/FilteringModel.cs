/*
 * Shared filter state for prosthetic and implant connection selection: the currently selected
 * supplier, implant supplier, connection and platform size, the individual filters, and a
 * collection of the filters that are active. ProstheticSelectionModel and
 * ImplantConnectionSelectionModel forward their selection properties here through Set, so their
 * selected values are stored in this object. The eight filter objects are fixed by the
 * constructor, while ActiveConfigFilters is an observable collection that callers add to and
 * remove from.
 */
#nullable enable
using System.Collections.ObjectModel;
using DentalConfig.ComponentModel;
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection
{
    public class FilteringModel : NotifyPropertyChangedBase
    {
        public FilteringModel(
            IImplantConfigFilterModel<ConnectionGeometryType> connectionGeometryTypeFilter,
            FullTextFilterModel fullTextFilter,
            IImplantConfigFilterModel<bool> partAngulationFilter,
            IImplantConfigFilterModel<ProstheticComponentModelType> prostheticComponentTypeFilter,
            IImplantConfigFilterModel<ScrewChannelAngulationType> screwChannelAngulationFilter,
            ConnectionFilterModel connectionIDFilter,
            FullTextConnectionFilterModel fullTextConnectionFilter,
            LibraryRestrictionRegexFilterModel libraryRegexFilter)
        {
            ConnectionGeometryTypeFilter = connectionGeometryTypeFilter;
            FullTextFilter = fullTextFilter;
            PartAngulationFilter = partAngulationFilter;
            ProstheticComponentTypeFilter = prostheticComponentTypeFilter;
            ScrewChannelAngulationFilter = screwChannelAngulationFilter;
            ConnectionIDFilter = connectionIDFilter;
            FullTextConnectionFilter = fullTextConnectionFilter;
            LibraryRestrictionRegexFilter = libraryRegexFilter;
        }

        /// <summary>
        /// SelectedSupplier holds a prosthetic supplier (SupplierModel) and SelectedImplantSupplier
        /// an implant supplier (ImplantSupplierModel); these are two separate values.
        /// </summary>
        public SupplierModel? SelectedSupplier { get; set; }
        public ImplantSupplierModel? SelectedImplantSupplier { get; set; }
        public ImplantConnectionModel? SelectedImplantConnection { get; set; }
        public ImplantConnectionPlatformSizeModel? SelectedPlatformSize { get; set; }
        /// <summary>
        /// Created once and never replaced, so bindings to it stay valid; its items use the
        /// non-generic IImplantConfigFilterModel, so filters over different value types can sit in
        /// it together.
        /// </summary>
        public ObservableCollection<IImplantConfigFilterModel> ActiveConfigFilters { get; } = new();

        public IImplantConfigFilterModel<ConnectionGeometryType> ConnectionGeometryTypeFilter { get; }
        public FullTextFilterModel FullTextFilter { get; }
        public IImplantConfigFilterModel<bool> PartAngulationFilter { get; }
        public IImplantConfigFilterModel<ProstheticComponentModelType> ProstheticComponentTypeFilter { get; }
        public IImplantConfigFilterModel<ScrewChannelAngulationType> ScrewChannelAngulationFilter { get; }
        public ConnectionFilterModel ConnectionIDFilter { get; }
        public FullTextConnectionFilterModel FullTextConnectionFilter { get; }
        /// <summary>
        /// Set from the constructor's libraryRegexFilter argument; the parameter and property names
        /// differ.
        /// </summary>
        public LibraryRestrictionRegexFilterModel LibraryRestrictionRegexFilter { get; }
    }
}
