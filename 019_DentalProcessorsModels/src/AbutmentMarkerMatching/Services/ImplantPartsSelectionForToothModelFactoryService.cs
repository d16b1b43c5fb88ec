/*
 * Creates the per-tooth model for choosing implant parts, which combines a prosthetic selection
 * with an optional implant connection selection. CreateModel builds one filter set from the filter
 * factory plus a library restriction regex taken from the tooth. It wires both selections to that
 * filter set with nothing selected and links each back to the resulting parent model. The regex
 * filter is left out when configService.IgnoreLibraryRestrictionRegexFromDentalProject is set,
 * when the tooth has no pattern, or when the pattern fails to compile. That last case is reported
 * rather than thrown.
 */
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public class ImplantPartsSelectionForToothModelFactoryService : IImplantPartsSelectionForToothModelFactoryService
    {
        public ImplantPartsSelectionForToothModelFactoryService(
          IAbutmentMarkerMatchingConfigService ConfigService,
          IErrorReportingService ErrorReportingService,
          IImplantConfigFiltersFactoryService ImplantConfigFiltersFactory)
        {
            configService = ConfigService;
            errorReportingService = ErrorReportingService;
            implantConfigFiltersFactory = ImplantConfigFiltersFactory;
        }

        public ImplantPartsSelectionForToothModel CreateModel(
          Tooth tooth,
          bool withConnectionSelection,
          IEnumerable<ImplantConfig> prostheticConfigs,
          AllSuppliersAndComponentSystems suppliersAndComponentSystems,
          IReadOnlyCollection<ImplantSupplierModel> implantConnectionSuppliers)
        {
            // Only tooth and prostheticConfigs are checked. implantConnectionSuppliers is read
            // only when withConnectionSelection is true, because the && in the condition below
            // short-circuits.
            ArgumentNullException.ThrowIfNull(tooth, nameof(tooth));
            ArgumentNullException.ThrowIfNull(prostheticConfigs, nameof(prostheticConfigs));

            // One FilteringModel instance is shared by the prosthetic selection and, when it is
            // created, the connection selection, so both work against the same filters. The last
            // filter slot may be null.
            FilteringModel prostheticFilteringModel = new FilteringModel(
                implantConfigFiltersFactory.CreateConnectionGeometryTypeFilter(), implantConfigFiltersFactory.CreateFullTextFilter(), implantConfigFiltersFactory.CreatePartAngulationFilterModel(),
                implantConfigFiltersFactory.CreateProstheticComponentTypeFilter(), implantConfigFiltersFactory.CreateScrewChannelAngulationFilterModel(), implantConfigFiltersFactory.CreateConnectionIDFilterModel(),
                new FullTextConnectionFilterModel(), CreateLibraryRestrictionRegexFilterModelIfUsableRegexDetectedAndDesired(tooth));
            // prostheticConfigs is materialized once here with ToList, so a lazy sequence is
            // enumerated only at this point. The selection starts with nothing selected and not
            // ongoing.
            ProstheticSelectionModel prostheticSelection = new ProstheticSelectionModel(
                suppliersAndComponentSystems.AllSuppliers,
                suppliersAndComponentSystems.AllComponentSystems,
                prostheticConfigs.ToList(),
                prostheticFilteringModel)
            {
                SelectedComponentSystem = null,
                SelectedSupplier = null,
                SelectedImplantConfig = null,
                IsSelectionOngoing = false,
            };
            // The connection selection is created only when it is requested and at least one
            // supplier is available; otherwise the result carries null.
            ImplantConnectionSelectionModel? connectionSelectionOrNull =
                withConnectionSelection && implantConnectionSuppliers.Count > 0
                ? new ImplantConnectionSelectionModel(implantConnectionSuppliers, prostheticFilteringModel)
                {
                    SelectedSupplier = null,
                    SelectedConnection = null,
                    SelectedPlatformSize = null,
                    IsSelectionOngoing = false
                } : null;
            ImplantPartsSelectionForToothModel result = new ImplantPartsSelectionForToothModel(tooth, prostheticSelection, connectionSelectionOrNull);
            // Parent links are set after construction because the parent needs both children
            // first, which forms a two-way reference.
            prostheticSelection.ParentModel = result;
            if (connectionSelectionOrNull != null)
                connectionSelectionOrNull.ParentModel = result;
            return result;
        }

        /// <summary>
        /// Returns null whenever no restriction should apply: disabled by configuration, no
        /// pattern, or an invalid pattern.
        /// </summary>
        private LibraryRestrictionRegexFilterModel? CreateLibraryRestrictionRegexFilterModelIfUsableRegexDetectedAndDesired(
          Tooth tooth)
        {
            if (configService.IgnoreLibraryRestrictionRegexFromDentalProject)
                return null;

            // A tooth whose implant type has an abutment uses the abutment-specific pattern, and
            // any other tooth uses the general one.
            string? regexOrNull = tooth.ImplantTypeHasAbutment ? tooth.ImplantLibraryRestrictionRegexAbutment : tooth.ImplantLibraryRestrictionRegex;
            if (string.IsNullOrWhiteSpace(regexOrNull))
                return null;

            Regex regex;
            try
            {
                // The Regex constructor throws ArgumentException for a malformed pattern.
                regex = new Regex(regexOrNull);
            }
            catch (Exception ex)
            {
                // An invalid pattern does not stop model creation. It is reported with the tooth
                // number and the pattern through the error reporting service, with false as the
                // second argument, and the tooth is then left without the restriction filter.
                Exception ArgumentException = new Exception($"Tooth {tooth.ToothNumberForDisplay} contains an invalid regex pattern: " + regexOrNull, ex);
                errorReportingService.HandleException(ArgumentException, false);
                return null;
            }
            return implantConfigFiltersFactory.CreateLibraryRestrictionRegexFilterModel(regex);
        }

        private IAbutmentMarkerMatchingConfigService configService;
        private IErrorReportingService errorReportingService;
        private IImplantConfigFiltersFactoryService implantConfigFiltersFactory;

    }
}
