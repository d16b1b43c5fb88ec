/*
 * Selects prosthetic implant configs and builds from them a supplier, component system, type and
 * subtype hierarchy for prosthetic selection. GetProstheticConfigs keeps a config only when its
 * library provides a fixture mesh plus the mesh its library type requires.
 * CreateSuppliersAndComponentSystems groups configs by supplier name, then library entry, then
 * selected type and subtype, collecting connection IDs upward from the subtypes. It returns both
 * the per-supplier tree and a flat list of every component system. The flat list is sorted by a
 * comparer the config service chooses at call time, and suppliers are sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalData;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    public class ProstheticSelectablesFactoryService : IProstheticSelectablesFactoryService
    {
        /// <summary>
        /// Read only when sorting, to choose between the root keyword ordering and the display
        /// information ordering.
        /// </summary>
        private IAbutmentMarkerMatchingConfigService _configService;

        public ProstheticSelectablesFactoryService(IAbutmentMarkerMatchingConfigService ConfigService)
        {
            _configService = ConfigService;
        }

        /// <summary>
        /// A lazy filter: the predicate runs again each time the result is enumerated.
        /// </summary>
        public IEnumerable<ImplantConfig> GetProstheticConfigs(IEnumerable<ImplantConfig> configs)
            => configs.Where(ImplantConfigIsEitherValidCADProstheticOrStockAbutment);

        public AllSuppliersAndComponentSystems CreateSuppliersAndComponentSystems(IEnumerable<ImplantConfig> allAvailableConfigs)
        {
            // Supplier names are trimmed and compared ignoring case, so " abc" and "ABC" fall into
            // one group. Configs without an entry or supplier share the empty-string group.
            IEnumerable<IGrouping<string, ImplantConfig>> configsPerSupplier = allAvailableConfigs.GroupBy(SupplierName, StringComparer.OrdinalIgnoreCase);

            List<SupplierModel> supplierModels = new();
            List<ComponentSystemModel> listsOfAllComponentSystems = new();

            foreach (IGrouping<string, ImplantConfig> configGroup in configsPerSupplier)
            {
                // The supplier has the same keywords - but let's handle them in any way - implying, as it should be distinct regardless.
                IEnumerable<IGrouping<ImplantLibraryEntry, ImplantConfig>> configsPerComponentSystem = configGroup.GroupBy(config => config.SelectedLibraryEntry);
                List<ComponentSystemModel> correspondingComponentSystems = new();

                foreach (IGrouping<ImplantLibraryEntry, ImplantConfig> system in configsPerComponentSystem)
                {
                    List<ComponentTypeModel> types = new();

                    // Configs with no selected type are left out of the types but still appear in
                    // the component system's ChildConfigs.
                    foreach (IGrouping<ImplantTypeConfig, ImplantConfig> group in system.Where(config => config.SelectedType != null)
                                                                                        .GroupBy(config => config.SelectedType))
                    {
                        // Once again, "could have" - but let's account for it odds are.
                        List<ComponentSubTypeModel> subtypes = new();

                        // Configs without a subtype are likewise dropped from the subtypes but
                        // kept in the type's ChildConfigs. Each subtype takes its connection IDs
                        // from its first config only.
                        foreach (IGrouping<ImplantSubtypeConfig, ImplantConfig> subGroup in group.Where(config => config.SelectedSubtype != null)
                                                                                                 .GroupBy(config => config.SelectedSubtype))
                        {
                            // They should be having all available connections from the same connection set - let's not risk it.
                            ImplantConfig firstConfigExpectedToContainAllConnections = subGroup.First();

                            // The part cannot be assembled if it lacks a connection as even stock abutments have a baseplate.
                            ComponentSubTypeModel subType = new()
                            {
                                ConnectionIDs = firstConfigExpectedToContainAllConnections.SelectedImplantConnectionIDs,
                                ChildConfigs = subGroup.ToList()
                            };

                            subtypes.Add(subType);
                        }

                        // The type's connection IDs are the subtype lists concatenated in order,
                        // with duplicates kept; for example, subtypes with [1,2] and [2,3] give
                        // [1,2,2,3].
                        ComponentTypeModel type = new()
                        {
                            ChildConfigs = group.ToList(),
                            SubTypes = subtypes,
                            ConnectionIDs = subtypes.SelectMany(subType => subType.ConnectionIDs).ToList()
                        };

                        types.Add(type);
                    }

                    // The system's connection IDs are, in the same way, all of its types' IDs
                    // concatenated.
                    ComponentSystemModel componentSystem = new(types, system.ToList(), types.SelectMany(type => type.ConnectionIDs).ToList());

                    correspondingComponentSystems.Add(componentSystem);
                }

                SupplierModel supplier = new(correspondingComponentSystems, configGroup.ToList());
                // Each supplier's systems are also appended to one flat list spanning all
                // suppliers.
                listsOfAllComponentSystems.AddRange(correspondingComponentSystems);

                supplierModels.Add(supplier);
            }

            SortComponentSystemsAlphabetically(listsOfAllComponentSystems);

            // This sort compares the trimmed supplier of each model's first config with
            // String.Compare, which is culture-aware and case-sensitive, unlike the grouping
            // above.
            supplierModels.Sort(new SupplierNameComparer());

            return new AllSuppliersAndComponentSystems(supplierModels, listsOfAllComponentSystems);
        }

        private static Boolean ImplantConfigIsEitherValidCADProstheticOrStockAbutment(ImplantConfig implantConfig)
        {
            // A null config or a config without a library entry is rejected, and every prosthetic
            // also needs a fixture mesh.
            ImplantLibraryEntry? entry = implantConfig?.SelectedLibraryEntry;
            if (entry is null || !HasOrCanGenerate(implantConfig!, ToothPartType.Fixture))
            {
                return false;
            }

            if (entry.LibraryType == ImplantLibraryType.CADProsthetic)
            {
                return HasOrCanGenerate(implantConfig!, ToothPartType.AbutmentAnalogModel);
            }

            if (entry.LibraryType == ImplantLibraryType.ProductionProsthetic)
            {
                return HasOrCanGenerate(implantConfig!, ToothPartType.Ati);
            }

            // Library types other than CAD prosthetic and production prosthetic are never
            // selectable.
            return false;
        }

        /// <summary>
        /// A non-empty mesh filename is taken to mean the mesh is present or can be generated.
        /// </summary>
        private static Boolean HasOrCanGenerate(ImplantConfig implantConfig, ToothPartType toothPartType)
            => !String.IsNullOrEmpty(implantConfig.GetFilenameOfTheMeshUsedFor(toothPartType));

        private static String SupplierName(ImplantConfig implantConfig)
            => implantConfig?.SelectedLibraryEntry?.Supplier?.Trim() ?? String.Empty;

        /// <summary>
        /// The setting is read on every call, so a change takes effect the next time the hierarchy
        /// is built.
        /// </summary>
        private void SortComponentSystemsAlphabetically(List<ComponentSystemModel> componentSystems)
            => componentSystems.Sort(_configService.SortLibrariesAlphabeticallyByRootKeywordOrdinalIgnoreCaseOrDisplayInformation ? new RootKeywordIgnoreCaseComparer() : new DisplayInformationComparer());

        private class SupplierNameComparer : IComparer<SupplierModel>
        {
            /// <summary>
            /// String.Compare places a null name before any non-null name.
            /// </summary>
            public Int32 Compare(SupplierModel? x, SupplierModel? y) => String.Compare(GetSupplierName(x), GetSupplierName(y));

            private static String? GetSupplierName(SupplierModel? supplier)
                => supplier?.ChildConfigs?.FirstOrDefault()?.SelectedLibraryEntry?.Supplier?.Trim();
        }

        private class RootKeywordIgnoreCaseComparer : IComparer<ComponentSystemModel>
        {
            /// <summary>
            /// An entry that does not implement IImplantLibraryEntry, or has no keyword, gives
            /// null, which sorts first.
            /// </summary>
            public Int32 Compare(ComponentSystemModel? x, ComponentSystemModel? y) => StringComparer.OrdinalIgnoreCase.Compare(GetRootKeyword(x), GetRootKeyword(y));

            private static String? GetRootKeyword(ComponentSystemModel? componentSystem)
                => (componentSystem?.ChildConfigs?.FirstOrDefault()?.SelectedLibraryEntry as IImplantLibraryEntry)?.Keyword?.Trim();
        }

        private class DisplayInformationComparer : IComparer<ComponentSystemModel>
        {
            /// <summary>
            /// Orders by the trimmed display information of the first config's entry, culture-aware
            /// and case-sensitive.
            /// </summary>
            public Int32 Compare(ComponentSystemModel? x, ComponentSystemModel? y) => String.Compare(GetDisplayInformation(x), GetDisplayInformation(y));

            private static String? GetDisplayInformation(ComponentSystemModel? componentSystem)
                => (componentSystem?.ChildConfigs?.FirstOrDefault()?.SelectedLibraryEntry as IImplantLibraryEntry)?.DisplayInformation?.Trim();
        }
    }
}
