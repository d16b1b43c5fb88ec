/*
 * Builds preview scenes for an implant config by clearing the scene, choosing which tooth part
 * types to show, and loading each through the load service. The matching preview shows only the
 * abutment marker and adds a click marker sphere at the origin. The prosthetic preview chooses
 * parts from the config's preview type, its available meshes and a keyword regex from
 * configuration. Any part that fails to load empties the whole scene, so no partial preview
 * remains.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using System;
using System.Text.RegularExpressions;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

public class PreviewSceneService(ILoadImplantPartsService LoadImplantPartsService, IAbutmentMarkerMatchingConfigService AbutmentMarkerMatchingConfigService) : IPreviewSceneService
{
    private readonly ILoadImplantPartsService loadImplantPartsService = LoadImplantPartsService;
    private readonly IAbutmentMarkerMatchingConfigService abutmentMarkerMatchingConfigService = AbutmentMarkerMatchingConfigService;

    public void UpdatePreviewForMatching(Scene previewScene, ImplantConfig implantConfig)
    {
        UpdatePreviewScene(previewScene, implantConfig, GetPreviewToothPartTypesForMatching);
        // An empty scene means no marker was loaded, so no click sphere is added.
        if (previewScene.ViewerObjects.Count == 0)
        {
            return;
        }

        previewScene.AddSphereMarker(Vec3.Zero, abutmentMarkerMatchingConfigService.RegistrationClickMarkerRadius, abutmentMarkerMatchingConfigService.RegistrationClickMarkerColor, false);
    }

    public void UpdateProstheticPreview(Scene previewScene, ImplantConfig implantConfig)
    {
        UpdatePreviewScene(previewScene, implantConfig, GetProstheticPreviewToothPartTypes);
    }

    private static bool HasMeshForToothPartType(ImplantConfig implantConfig, ToothPartType toothPartType)
    {
        // A config has a mesh for a type only when its file name is neither null nor empty.
        return !string.IsNullOrEmpty(implantConfig.GetFilenameOfTheMeshUsedFor(toothPartType));
    }
    private static ToothPartType[]? GetPreviewToothPartTypesForMatching(ImplantConfig implantConfig)
    {
        if (!HasMeshForToothPartType(implantConfig, ToothPartType.AbutmentMarker))
            return null;
        return [ToothPartType.AbutmentMarker];
    }

    /// <summary>
    /// Checks run in order and the first match wins: keyword match with Support and WaxKey meshes,
    /// then the config's own preview type, then Support alone, then Support with the connection
    /// bar.
    /// </summary>
    private ToothPartType[]? GetProstheticPreviewToothPartTypes(ImplantConfig implantConfig)
    {
        // Without a preview type set, no prosthetic preview is shown.
        if (implantConfig.PreviewToothPartType is not { } previewToothPartType)
        {
            return null;
        }

        Regex? libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry = abutmentMarkerMatchingConfigService.LibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
        // A library keyword matching the configured regex shows Support and WaxKey, provided both
        // meshes exist.
        if (libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry is not null &&
            libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry.IsMatch(implantConfig.SelectedLibraryEntry.Keyword) &&
            HasMeshForToothPartType(implantConfig, ToothPartType.Support) &&
            HasMeshForToothPartType(implantConfig, ToothPartType.WaxKey))
            return [ToothPartType.Support, ToothPartType.WaxKey];

        if (HasMeshForToothPartType(implantConfig, previewToothPartType))
            return [previewToothPartType];

        // Support is shown alone only when there is no connection bar mesh; otherwise the next
        // check adds the bar.
        if (HasMeshForToothPartType(implantConfig, ToothPartType.Support) &&
            !HasMeshForToothPartType(implantConfig, ToothPartType.GenericConnectionBar))
            return [ToothPartType.Support];

        if (HasMeshForToothPartType(implantConfig, ToothPartType.Support) &&
            HasMeshForToothPartType(implantConfig, ToothPartType.GenericConnectionBar))
            return [ToothPartType.Support, ToothPartType.GenericConnectionBar];

        return null;
    }

    private static void ClearScene(Scene previewScene)
    {
        foreach (var viewerObject in previewScene.ViewerObjects)
        {
            previewScene.RemoveObject(viewerObject, true);
        }
    }

    private void UpdatePreviewScene(Scene previewScene, ImplantConfig implantConfig, Func<ImplantConfig, ToothPartType[]?> getRequiredToothPartTypes)
    {
        // The scene is cleared first, so a null config or null type list leaves it empty.
        ClearScene(previewScene);
        ToothPartType[]? requiredToothPartTypes;
        if (implantConfig is not null && (requiredToothPartTypes = getRequiredToothPartTypes(implantConfig)) is not null)
        {
            foreach (var toothPartType in requiredToothPartTypes)
            {
                var toothPart = loadImplantPartsService.LoadImplantPart(implantConfig, previewScene, toothPartType);
                if (toothPart is null)
                {
                    // One failed load clears everything already added, so either all required
                    // parts are shown or none.
                    ClearScene(previewScene);
                    return;
                }
                previewScene.AddObject(toothPart);
            }
        }
    }
}
