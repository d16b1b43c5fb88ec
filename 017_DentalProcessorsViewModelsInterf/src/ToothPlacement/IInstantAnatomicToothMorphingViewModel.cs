/*
 * Async view model for instant anatomic tooth morphing, loaded with an
 * InstantAnatomicToothMorphingModel and backed by a config service. Most options come as a pair:
 * an Enabled or Possible flag and a CurrentlyEnabled or CurrentlyPossible flag. These cover front
 * and posterior abrasion, abrasion facets, deformation, dynamic occlusion and freeforming, and
 * settable switches choose the active modes. It holds the auto articulator and min-thickness view
 * models. Abrasion updates start through two StartOrUpdate methods with EndCurrentTimedUpdate
 * alongside, freeform updates use a start and end pair, and Finalize and ReloadAsync close or
 * reload.
 */
using System.Collections.Generic;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.ViewModels.Interface.Articulator;
using DentalProcessors.ViewModels.Interface.MinThickness;
using System.Threading.Tasks;
using DentalBaseDotNet;

namespace DentalProcessors.ViewModels.Interface.ToothPlacement;

public interface IInstantAnatomicToothMorphingViewModel
: IGenericAsyncViewModel<InstantAnatomicToothMorphingModel>
{
    bool OptionsEnabled
    {
        get;
    }
    /// <summary>
    /// Settable, unlike OptionsEnabled, which is read-only.
    /// </summary>
    bool OptionsCurrentlyEnabled
    {
        get;
        set;
    }

    bool DeactivateAnyDeformationCurrentlyEnabled
    {
        get;
    }
    bool ToothAbrasionFrontEnabled
    {
        get;
    }
    bool ToothAbrasionPosteriorEnabled
    {
        get;
    }
    bool ToothAbrasionPosteriorCurrentlyEnabled
    {
        get;
    }
    bool ToothAbrasionFrontCurrentlyEnabled
    {
        get;
    }
    bool AbrasionFacetsEnabled
    {
        get;
    }
    bool AbrasionFacetsCurrentlyEnabled
    {
        get;
    }
    bool DynamicOcclusionCurrentlyPossible
    {
        get;
    }
    bool OnTheFlyAntagonistAdaptationPossible
    {
        get;
    }
    bool DeformWithMinThicknessEnabled
    {
        get;
    }
    bool FreeformingROIOrPartsEnabled
    {
        get;
    }

    /// <summary>
    /// Freeforming modes: a transform, a small or large region of interest, or parts.
    /// </summary>
    bool FreeformTransformActive
    {
        get; set;
    }
    bool FreeformingROISmallActive
    {
        get; set;
    }
    bool FreeformingROILargeActive
    {
        get; set;
    }
    bool FreeformingPartsActive
    {
        get; set;
    }
    /// <summary>
    /// Adaptation switches for cutting with or deforming against the antagonist, deforming with
    /// minimum thickness, and turning off any deformation.
    /// </summary>
    bool CutWithAntagonist
    {
        get; set;
    }
    bool DeactivateAnyDeformation
    {
        get; set;
    }
    bool DefWithAntagonist
    {
        get; set;
    }
    bool DefWithMinThickness
    {
        get; set;
    }
    /// <summary>
    /// Abrasion ratios are kept apart for front and posterior teeth; StartOrUpdateAbrasion_AllTeeth
    /// chooses between them through its frontOrPremolar flag.
    /// </summary>
    double ToothAbrasionRatioFront
    {
        get; set;
    }
    double ToothAbrasionRatioPosterior
    {
        get; set;
    }
    double AbrasionFacetsStaticOffset
    {
        get; set;
    }
    /// <summary>
    /// Read-only bounds and off value that go with the settable AbrasionFacetsStaticOffset.
    /// </summary>
    double AbrasionFacetsMin
    {
        get;
    }
    double AbrasionFacetsMax
    {
        get;
    }
    double AbrasionFacetsOff
    {
        get;
    }
    bool DynamicAdaptationActive
    {
        get; set;
    }

    /// <summary>
    /// The articulator and min-thickness view models this one builds on, each with its own async
    /// load.
    /// </summary>
    IAutoArticulatorViewModel AutoArticulatorViewModel
    {
        get;
    }
    IMinThicknessSpecialHandlingViewModel MinThicknessSpecialHandlingViewModel
    {
        get;
    }
    string ExpanderGroupName
    {
        get;
    }
    IInstantAnatomicToothMorphingHelper OnTheFlyHelper
    {
        get;
    }
    /// <summary>
    /// The tooth parts acted on, as a mutable IList.
    /// </summary>
    IList<ToothPart> ActingParts
    {
        get;
    }
    bool IsLoaded
    {
        get;
    }
    /// <summary>
    /// Multiple freeform transforms have the same pair of general and current possibility flags,
    /// plus a settable active switch.
    /// </summary>
    bool FreeformTransformMultiplePossible
    {
        get;
    }
    bool FreeformTransformMultipleCurrentlyPossible
    {
        get;
    }
    bool FreeformTransformMultipleActive
    {
        get; set;
    }
    bool PartInteractionCurrentlyAllowed
    {
        get; set;
    }
    IInstantAnatomicToothMorphingViewModelConfigService ConfigService
    {
        get;
    }

    Task<bool> Finalize();
    /// <summary>
    /// The abrasion value goes with a front or premolar flag and a flag for finalizing only
    /// manually.
    /// </summary>
    void StartOrUpdateAbrasion_AllTeeth(double value, bool frontOrPremolar, bool onlyFinalizeManually);
    void StartOrUpdateAbrasionFacets(double value, bool onlyFinalizeManually);
    void EndCurrentTimedUpdate();
    Task<bool> ReloadAsync();
    /// <summary>
    /// Takes the viewer object and a relative Matrix4 transform, and returns a bool.
    /// </summary>
    bool StartFreeformUpdate(ViewerObject viewerObject, Matrix4 relativeMatrix);
    void EndFreeformUpdate();
}
