/*
 * Turns a DSCore material name or service name into a ToothMaterial for a work type. The public
 * entry points build a list of candidate work definitions and hand it to ResolveMaterialCore.
 * Candidates come from the material mappings, from the abutment materials of the work parameters
 * or from all materials the work type uses. The core step takes the only candidate, else a
 * material remembered in the preference cache for the same source name, else asks the user through
 * IMaterialSelectionHelper and may store the answer back. Abutments and other teeth use separate
 * preference caches, and in automatic imports an unresolved choice throws instead of showing a
 * dialog.
 */
using DentalConfig;
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.DataAccess.Model;
using SylaNex.DentalObjects.Model;
using SylaNex.DentalObjects.Model.Constructions;
using SylaNex.DentalObjects.Utils;
using SylaNex.Import.Common;
using SylaNex.Import.Common.Model;
using SylaNex.Import.Common.Model.Preferences;
using SylaNex.DSCore.Model.Api;
using SylaNex.DSCore.Model.ScanImport06;
using SylaNex.DSCore.FormatConversion;
using EnumerableExtensions;
using System.Collections;
using System.Data;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Encapsulates logic to resolve the right material based on a DSCore provided material class name.
    /// Falls back to asking the user if no unambiguous decision can be made.
    /// </summary>
    public class MaterialResolver
    {
        private readonly ImportMappings _importMappings;
        private readonly DAOFactory _daoFactory;
        private readonly WorkParamsInfo _workParamsInfo;
        private readonly IMaterialSelectionHelper _materialSelectionHelper;
        /// <summary>
        /// Two preference stores, one for abutment choices and one for all others;
        /// SelectMaterialPreferenceCache picks between them by the isAbutment flag.
        /// </summary>
        private readonly IMaterialPreferenceCacheManager _defaultMaterialReferenceCacheManager;
        private readonly IMaterialPreferenceCacheManager _abutmentMaterialReferenceCacheManager;

        public MaterialResolver(ImportMappings importMappings, DAOFactory daoFactory, WorkParamsInfo workParamsInfo,
            IMaterialSelectionHelper materialSelectionHelper, IMaterialPreferenceCacheManager defaultMaterialPreferenceCacheManager,
            IMaterialPreferenceCacheManager abutmentMaterialCacheManager)
        {
            _importMappings = importMappings;
            _daoFactory = daoFactory;
            _workParamsInfo = workParamsInfo;
            _materialSelectionHelper = materialSelectionHelper;
            _defaultMaterialReferenceCacheManager = defaultMaterialPreferenceCacheManager;
            _abutmentMaterialReferenceCacheManager = abutmentMaterialCacheManager;
        }

        /// <summary>
        /// Checks the reconstruction name, its work type in the database and the material name in
        /// that order, and throws UnknownMappingException with a translated message for the first
        /// that fails. Abutments take their candidates from SelectAvailableAbutmentMaterials. Other
        /// teeth use the mapped material classes, and fall back to every material the work type
        /// uses when the mapping is missing, has no classes or matches nothing.
        /// </summary>
        public ToothMaterial ResolveMaterialFromMaterialClass(string dscoreMaterialName, string? reconstructionName, IEnumerable<int> affectedToothNumbers, string orderId, bool isAbutment, bool isAutoImport)
        {
            if (string.IsNullOrEmpty(reconstructionName))
            {
                throw new UnknownMappingException("Reconstruction type is null or empty.", DentalConfig.ConfigBase.Translation["ScanImport06.ReconstructionTypeMappingMissing"]);
            }
            WorkType? workType = _daoFactory.WorkTypeDAO.GetItem(reconstructionName);
            if (workType == null)
            {
                throw new UnknownMappingException($"No work type found for '{reconstructionName}'.", DentalConfig.ConfigBase.Translation.StringFormat("ScanImport06.ReconstructionTypeMissingInProjectFileDB", reconstructionName));
            }

            if (string.IsNullOrEmpty(dscoreMaterialName))
            {
                throw new UnknownMappingException("Material name is null or empty.", DentalConfig.ConfigBase.Translation["ScanImport06.ToothMaterialMissing"]);
            }
            IList<WorkDefinition> materialOptions = (new List<WorkDefinition>());
            if (isAbutment)
            {
                // Each abutment material is paired with the resolved work type, so the core step
                // receives the same WorkDefinition shape as for other teeth.
                materialOptions = SelectAvailableAbutmentMaterials(dscoreMaterialName).Select(mat => new WorkDefinition()
                {
                    Material = mat,
                    WorkType = workType
                }).ToList();
            }
            else
            {
                MaterialMapping? materialMapping = _importMappings.GetMaterialMapping(dscoreMaterialName);
                // The negation is lifted over bool?, so together with ?? false this is true only
                // when a mapping exists and its MaterialClass list has entries.
                if (!materialMapping?.MaterialClass.IsNullOrEmpty() ?? false)
                {
                    // isAbutment is always false in this branch, so the filter always comes from
                    // the default preference cache.
                    materialOptions = workType.FindWorkDefinitionFromMaterialClass(materialMapping!.MaterialClass, GetPreferredMaterialFilter(isAbutment), _workParamsInfo);
                }
                // Check result because if no material was found the list will be empty.
                if(materialOptions.Count == 0)
                {
                    materialOptions = workType.UsedMaterials;
                }
            }

            return ResolveMaterialCore(workType, materialOptions, dscoreMaterialName, affectedToothNumbers, orderId, isAbutment, isAutoImport);
        }

        /// <summary>
        /// Offers every material of the given work type as a candidate. The service name serves as
        /// the preference key, and the default cache is used because isAbutment is false.
        /// </summary>
        public ToothMaterial ResolveMaterialFromWorkType(WorkType workType, string serviceName, IEnumerable<int> affectedToothNumbers, string orderId, bool isAutoImport)
        {
            return ResolveMaterialCore(workType, workType.UsedMaterials, serviceName, affectedToothNumbers, orderId, isAbutment: false, isAutoImport);
        }

        /// <summary>
        /// mappingSourceName is the key under which a user's choice is remembered, so the same
        /// DSCore material or service name resolves without a dialog on later imports. With zero
        /// candidates the single-option shortcut does not apply, and the cache lookup, the
        /// background check and the dialog follow as usual.
        /// </summary>
        private ToothMaterial ResolveMaterialCore(WorkType workType, IList<WorkDefinition> materialOptions, string mappingSourceName, IEnumerable<int> affectedToothNumbers, string orderId, bool isAbutment, bool isAutoImport)
        {
            // Single material: use it directly
            if (materialOptions.Count == 1)
            {
                return ToothMaterial.Resolved(workType, materialOptions[0]);
            }

            IMaterialPreferenceCacheManager targetCacheManager = SelectMaterialPreferenceCache(isAbutment);
            MaterialPreferenceCache materialPreferenceCache = targetCacheManager.GetForWorkParamsInfo(_workParamsInfo);

            // Reuse previously selected material
            string? preferredMaterialName = materialPreferenceCache.GetTargetMaterial(mappingSourceName);
            if (preferredMaterialName is not null)
            {
                // A remembered material counts only while it is still among the candidates, and
                // the ShortName comparison is case-sensitive; otherwise the decision falls through
                // to the user.
                WorkDefinition? preferredMaterial = materialOptions.FirstOrDefault(x => x.Material.ShortName == preferredMaterialName);
                if (preferredMaterial is not null)
                {
                    return ToothMaterial.Resolved(workType, preferredMaterial);
                }
            }

            // Background imports cannot show a dialog, so any case not settled above fails the
            // import here.
            if (isAutoImport)
            {
                throw new DSCoreImportNonUniqueMaterialException($"Material selection for '{mappingSourceName}' required while running in background. Import failed.");
            }
            // Show selection dialog
            ConstructionContainer constructions = new ConstructionContainer();

            bool isMaterialFilterRequired = materialPreferenceCache?.IsMaterialFilterRequired ?? true;

            // The dialog gets one construction, keyed by the source name and limited to the
            // candidates. It is placed on the first affected tooth, or on tooth 0 when the
            // sequence is empty.
            constructions.AddConstruction(new DSCoreMaterial(mappingSourceName), new ToothConstruction(affectedToothNumbers.FirstOrDefault(), workType.ShortName)
            {
                AvailableMaterials = materialOptions.AsReadOnly()
            });

            string title = isAbutment ? DentalConfig.ConfigBase.Translation.StringFormat("ScanImport06.ChooseMaterialForAbutment", orderId) : DentalConfig.ConfigBase.Translation.StringFormat("ScanImportCommon.MaterialSelectionForOrder.Title", orderId);
            // Only non-abutment selections are pre-filtered with the cached preferred filter;
            // abutments get no filter.
            string? filter = isAbutment != false ? null : materialPreferenceCache?.PreferredMaterialFilter;
            IMaterialSelection materialSelection = _materialSelectionHelper.SelectMaterials(constructions, isMaterialFilterRequired, filter, title);
            // A null selection aborts the import as cancelled, while a dialog closed without a
            // choice fails as a non-unique material.
            if (materialSelection is null)
            {
                throw new DSCoreParallelImportConflictResolutionException(ImportState.Cancelled);
            }
            if (!materialSelection.IsSelectionDone)
            {
                throw new DSCoreImportNonUniqueMaterialException("Material selection was not done by user. Import failed.");
            }
            // Extract selected material
            KeyValuePair<ConstructionGroup, MaterialMappingPreferences> switchToFirstRow = materialSelection.GetMaterialForGroups().First();
            MaterialMappingPreferences value = switchToFirstRow.Value;
            WorkDefinition resolvedMaterial = value.SelectedMaterial;

            // Update preference cache
            if (materialPreferenceCache is not null)
            {
                if (value.MakeSelectedMaterialPreferred)
                {
                    IMaterial boundMaterial = constructions.GetMaterialForConstructionGroup(switchToFirstRow.Key);

                    // The preference is stored under the bound material's name, with its display
                    // name falling back to that name. The filter keyword is kept only when a
                    // filter was required, and the image only when the dialog did not show
                    // material names.
                    materialPreferenceCache.AddOrUpdateMaterialPreference(
                        boundMaterial.Name,
                        boundMaterial.DisplayName ?? boundMaterial.Name,
                        isMaterialFilterRequired ? value.SelectedMaterialFilter?.Keyword : null,
                        resolvedMaterial.Material.ShortName,
                        resolvedMaterial.Material.DisplayName,
                        targetMaterialFrontendImageBase64: materialSelection.ShowMaterialName ? null : resolvedMaterial.Material.MaterialImage?.Base64Content,
                        targetMaterialFrontendImageName: materialSelection.ShowMaterialName ? null : resolvedMaterial.Material.MaterialImage?.Name);
                }
                if (value.MakeSelectedMaterialFilterPreferred)
                {
                    materialPreferenceCache.PreferredMaterialFilter = value.SelectedMaterialFilter?.Keyword;
                }
                // Persists once after both updates, and only when the user asked for at least one
                // of them.
                if (value.MakeSelectedMaterialPreferred || value.MakeSelectedMaterialFilterPreferred)
                {
                    targetCacheManager.Persist(materialPreferenceCache);
                }
            }
            return ToothMaterial.Resolved(workType, resolvedMaterial);
        }

        private IMaterialPreferenceCacheManager SelectMaterialPreferenceCache(bool isAbutment)
        {
            if (isAbutment)
            {
                return _abutmentMaterialReferenceCacheManager;
            }
            return _defaultMaterialReferenceCacheManager;
        }

        /// <summary>
        /// Reads the preferred filter from the abutment or the default cache; it narrows the
        /// material-class lookup for non-abutments.
        /// </summary>
        private string? GetPreferredMaterialFilter(bool forAbutment)
        {
            MaterialPreferenceCache whatever = SelectMaterialPreferenceCache(forAbutment).GetForWorkParamsInfo(_workParamsInfo);
            return whatever.PreferredMaterialFilter;
        }

        /// <summary>
        /// Returns the abutment materials whose ShortName matches a class of the abutment mapping,
        /// ignoring case. With no mapping, no classes or no match it returns every available
        /// abutment material. For example, with A and B available, classes ["b"] yield [B] and
        /// classes ["c"] yield [A, B].
        /// </summary>
        public IReadOnlyCollection<Material> SelectAvailableAbutmentMaterials(string materialName)
        {
            List<string> materialNamesByClass = new List<string>();
            MaterialMapping? mapping = _importMappings.GetAbutmentMaterialMapping(materialName);
            IReadOnlyCollection<Material> available = AbutmentMaterialHelper.GetAbutmentMaterialsFromWorkParamsInfo(_daoFactory, _workParamsInfo);
            if (!mapping?.MaterialClass.IsNullOrEmpty() ?? false)
            {
                materialNamesByClass = available.Select(material => material.ShortName).Where(am => mapping!.MaterialClass.Any(materialClassName => materialClassName.Equals(am, StringComparison.InvariantCultureIgnoreCase))).ToList();
            }
            if (materialNamesByClass.Count == 0)
            {
                return available;
            }
            // Turns the matched names back into Material objects; the full list is returned again
            // only if this finds nothing.
            List<Material> resolvedAbutmentMaterials = available.Where(mat => materialNamesByClass.Any(mnbc => mnbc.Equals(mat.ShortName, StringComparison.InvariantCultureIgnoreCase))).ToList();
            if (resolvedAbutmentMaterials.Count == 0)
            {
                return available;
            }
            return resolvedAbutmentMaterials;
        }
    }

}
