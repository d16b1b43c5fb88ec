/*
 * Builds the filters that narrow a list of implant configurations for prosthetic selection. The
 * filters cover connection geometry, component type, full text, part angulation, screw channel
 * angulation, connection ID and a library keyword regex. Each factory method creates a filter
 * model and assigns a predicate that captures the model itself, so the predicate reads the current
 * selection or search text each time it is evaluated. Most predicates let a configuration pass
 * when its attribute cannot be determined, so configurations with unknown data are not hidden. The
 * part and component data comes from the injected part info and prosthetic component type
 * services.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using DentalData;
using DentalData.LibraryServices;

using DentalProcessors.Models.AbutmentMarkerMatching.Models.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models.Generic;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <inheritdoc/>
public class ImplantConfigFiltersFactoryService(IAbutmentMarkerMatchingConfigService ConfigService,
                                                      IPartInfoService PartInfoService,
                                                      IProstheticComponentTypeService ProstheticComponentTypeService): IImplantConfigFiltersFactoryService
{
    /// <inheritdoc/>
    public IImplantConfigFilterModel<ConnectionGeometryType> CreateConnectionGeometryTypeFilter()
    {
        // The initial selection is the default enum value, and every enum value is offered as an
        // option.
        ImplantConfigFilterModel<ConnectionGeometryType> filter =
            new(default, Enum.GetValues<ConnectionGeometryType>(), true);
        // The lambda reads filter.SelectedOption when it runs rather than when it is created, so
        // changing the selection changes the filtering without replacing the predicate.
        filter.FilterPredicate = config => MatchesConnectionGeometryType(config, filter.SelectedOption);
        return filter;
    }

    /// <inheritdoc/>
    public IImplantConfigFilterModel<ProstheticComponentModelType> CreateProstheticComponentTypeFilter()
    {
        ImplantConfigFilterModel<ProstheticComponentModelType> filter =
            new(default, Enum.GetValues<ProstheticComponentModelType>(), true);
        filter.FilterPredicate = config => MatchesProstheticComponentType(config, filter.SelectedOption);
        return filter;
    }

    /// <inheritdoc/>
    public FullTextFilterModel CreateFullTextFilter()
    {
        FullTextFilterModel filter = new();
        // The applied search string is read from the model on each evaluation, so a new search
        // takes effect without building a new filter.
        filter.FilterPredicate = config => MatchesFullTextSearch(config, filter.AppliedSearchString);
        return filter;
    }

    /// <inheritdoc/>
    public IImplantConfigFilterModel<bool> CreatePartAngulationFilterModel()
    {
        // The filter starts with false selected and offers only false and true as options.
        ImplantConfigFilterModel<bool> filter =
            new(false, [false, true], true);
        filter.FilterPredicate = config => MatchesPartAngulation(config, filter.SelectedOption);
        return filter;
    }

    /// <inheritdoc/>
    public IImplantConfigFilterModel<ScrewChannelAngulationType> CreateScrewChannelAngulationFilterModel()
    {
        ImplantConfigFilterModel<ScrewChannelAngulationType> filter =
            new(default, Enum.GetValues<ScrewChannelAngulationType>(), true);
        filter.FilterPredicate = config => MatchesScrewChannelAngulation(config, filter.SelectedOption);
        return filter;
    }

    /// <inheritdoc/>
    public ConnectionFilterModel CreateConnectionIDFilterModel()
    {
        ConnectionFilterModel filter = new();
        // The whole model is passed in, because the predicate chooses between its platform size
        // and its implant connection at evaluation time.
        filter.FilterPredicate = config => MatchesConnectionIDs(config, filter);
        return filter;
    }

    /// <inheritdoc/>
    public LibraryRestrictionRegexFilterModel CreateLibraryRestrictionRegexFilterModel(Regex? libraryRestrictionRegex)
    {
        // The configuration decides whether this filter may be disabled. The regex, by contrast,
        // is fixed when the filter is created.
        LibraryRestrictionRegexFilterModel filter = new(ConfigService.CanLibraryRestrictionRegexFilterBeDisabled);
        filter.FilterPredicate = config => MatchesLibraryRestrictionRegex(config, libraryRestrictionRegex);
        return filter;
    }

    /// <summary>
    /// Removes all whitespace from both strings, then performs an invariant-culture,
    /// case-insensitive substring test. For example, "ab 12" is found in "xxAB12yy". A search
    /// string that consists only of whitespace reduces to an empty string, which is found in any
    /// string.
    /// </summary>
    private static bool MatchStringIgnoringWhiteSpace(string stringToBeFound, string stringToBeSearchedThrough)
    {
        string stringToBeFoundWithoutSpaces =
            new(stringToBeFound.Where(c => !char.IsWhiteSpace(c)).ToArray());
        string stringToBeSearchedThroughWithoutSpaces =
            new(stringToBeSearchedThrough.Where(c => !char.IsWhiteSpace(c)).ToArray());

        return stringToBeSearchedThroughWithoutSpaces.Contains(stringToBeFoundWithoutSpaces, StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool MatchesLibraryRestrictionRegex(ImplantConfig config, Regex? libraryRestrictionRegex)
    {
        string? implantKeyword = config.SelectedLibraryEntry?.Keyword;
        // A configuration passes when it has no usable keyword, when no regex is given, or when
        // the keyword matches the regex.
        return string.IsNullOrWhiteSpace(implantKeyword) || libraryRestrictionRegex is null || libraryRestrictionRegex.IsMatch(implantKeyword);
    }

    private bool MatchesConnectionGeometryType(ImplantConfig config, ConnectionGeometryType connectionGeometryType)
    {
        ConnectionGeometryType? connectionGeometryTypeOfConfig = ProstheticComponentTypeService.GetConnectionGeometryType(config);
        // When the service cannot determine a geometry type for the configuration, the
        // configuration passes regardless of the selected type.
        return !connectionGeometryTypeOfConfig.HasValue || connectionGeometryTypeOfConfig.Value == connectionGeometryType;
    }

    private bool MatchesProstheticComponentType(ImplantConfig config, ProstheticComponentModelType prostheticComponentType)
    {
        // A configuration that cannot be categorized passes every selection.
        if(ProstheticComponentTypeService.Categorize(config) is not ProstheticComponentType componentType)
        {
            return true;
        }

        // A direct-to-implant blank with a premilled connection must be a prefabricated abutment
        // and must also be confirmed by the service, where an unknown answer counts as no. A plain
        // direct-to-implant blank corresponds to a custom prefabricated abutment. Any other
        // selected value throws an ArgumentException.
        return prostheticComponentType switch
        {
            ProstheticComponentModelType.AbutmentBlank => componentType == ProstheticComponentType.AbutmentBlank,
            ProstheticComponentModelType.PrefabricatedAbutment => componentType == ProstheticComponentType.PrefabricatedAbutment,
            ProstheticComponentModelType.DirectToImplantBlankWithPremilledConnection =>
                componentType == ProstheticComponentType.PrefabricatedAbutment && (ProstheticComponentTypeService.IsDirectToImplantUsingBlanksWithPremilledConnection(config) ?? false),
            ProstheticComponentModelType.DirectToImplantBlank => componentType == ProstheticComponentType.CustomPrefabricatedAbutment,
            _ => throw new ArgumentException($"{prostheticComponentType} is not supported by {nameof(ImplantConfigFiltersFactoryService)}{nameof(MatchesProstheticComponentType)}",
                                             nameof(prostheticComponentType)),
        };
    }

    private bool MatchesFullTextSearch(ImplantConfig config, string? searchString)
    {
        // Unlike the other predicates, this one throws when the configuration or its selected
        // library entry is null.
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(config.SelectedLibraryEntry, nameof(config.SelectedLibraryEntry));

        // An empty or whitespace-only search shows every configuration.
        if(string.IsNullOrWhiteSpace(searchString))
        {
            return true;
        }
        
        string? supplier = config.SelectedLibraryEntry.Supplier;
        string? displayInformation = config.DisplayInformationDescriptorForSelectedWithoutKeywords;
        // The supplier and the display text are checked first. Each one is used only when it is
        // not null.
        if((supplier is not null && MatchStringIgnoringWhiteSpace(searchString, supplier) ||
            (displayInformation is not null && MatchStringIgnoringWhiteSpace(searchString, displayInformation))))
        {
            return true;
        }

        // Part numbers are checked only for the tooth part types that the configuration service
        // lists as relevant for part number matching.
        foreach(string partNumber in PartInfoService.GetAllCachedPartNumbersFor(config, ConfigService.ToothPartTypesInterestingForPartNumberMatch))
        {
            if(MatchStringIgnoringWhiteSpace(searchString, partNumber))
            {
                return true;
            }
        }

        // When neither the supplier nor the display text has any content, the configuration passes
        // even though nothing matched, so entries without descriptive text are never hidden by a
        // search.
        if(string.IsNullOrWhiteSpace(supplier) && string.IsNullOrWhiteSpace(displayInformation))
        {
            return true;
        }

        return false;
    }

    private bool MatchesPartAngulation(ImplantConfig config, bool isAngled)
    {
        // The service returns null when the angulation is unknown, and in that case the
        // configuration passes.
        bool? angulationOfConfiguration = ProstheticComponentTypeService.IsAngledProstheticComponent(config);
        if(angulationOfConfiguration.HasValue)
        {
            return angulationOfConfiguration.Value == isAngled;
        }

        return true;
    }

    private bool MatchesScrewChannelAngulation(ImplantConfig config, ScrewChannelAngulationType angulation)
    {
        // A configuration whose screw channel angulation cannot be determined passes every
        // selection.
        if(ProstheticComponentTypeService.DetermineScrewChannelAngulationTypeForCADProsthetic(config) is not ScrewChannelAngulationType screwChannelAngulationType)
        {
            return true;
        }
        
        return screwChannelAngulationType == angulation;
    }

    private bool MatchesConnectionIDs(ImplantConfig config, ConnectionFilterModel filter)
    {
        // The platform size ID takes priority when a platform size is selected. Otherwise, the ID
        // of the implant connection is used.
        string filterConnectionId = filter.PlatformSize?.ConnectionID ?? filter.ImplantConnection.ConnectionID;
        // This is a prefix match, so a filter ID of "X1" matches a configuration ID of "X1-P2". A
        // configuration with no connection IDs never passes.
        return config.SelectedImplantConnectionIDs.Any(connectionId => connectionId.StartsWith(filterConnectionId));
    }
}
