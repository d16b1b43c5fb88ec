/*
 * Declares a factory for each kind of implant config filter model, plus the
 * ProstheticComponentModelType enum that one of those filters uses as its option type. Four
 * methods return the generic IImplantConfigFilterModel over an option type, while three return
 * concrete model classes. Only the library restriction filter takes an argument, a compiled Regex,
 * so callers must build it before asking for that filter.
 */
using DentalData.LibraryServices;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using System.Text.RegularExpressions;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services
{
    public interface IImplantConfigFiltersFactoryService
    {
        IImplantConfigFilterModel<ConnectionGeometryType> CreateConnectionGeometryTypeFilter();
        ConnectionFilterModel CreateConnectionIDFilterModel();
        FullTextFilterModel CreateFullTextFilter();
        /// <summary>
        /// Typed on bool, so its option set can hold at most two distinct values.
        /// </summary>
        IImplantConfigFilterModel<bool> CreatePartAngulationFilterModel();
        /// <summary>
        /// The option type is the enum declared below in this namespace.
        /// </summary>
        IImplantConfigFilterModel<ProstheticComponentModelType> CreateProstheticComponentTypeFilter();
        IImplantConfigFilterModel<ScrewChannelAngulationType> CreateScrewChannelAngulationFilterModel();
        /// <summary>
        /// Takes a ready Regex instance rather than a pattern string, so the caller compiles it
        /// before this call.
        /// </summary>
        LibraryRestrictionRegexFilterModel CreateLibraryRestrictionRegexFilterModel(Regex libraryRestrictionRegex);
    }

    /// <summary>
    /// Implicit values follow declaration order: AbutmentBlank 0, DirectToImplantBlank 1,
    /// PrefabricatedAbutment 2, DirectToImplantBlankWithPremilledConnection 3. Reordering changes these numbers.
    /// </summary>
    public enum ProstheticComponentModelType
    {
        AbutmentBlank,
        DirectToImplantBlank,
        PrefabricatedAbutment,
        DirectToImplantBlankWithPremilledConnection
    }
}
