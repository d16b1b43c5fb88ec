/*
 * Provides two implementations of the instant anatomic tooth morphing config interface, one for
 * the AI-crown workflow and one for single-tooth placement. Both read from an injected
 * ApplicationSettingsProviderCAD on each access. Most properties read the same settings in both.
 * They differ in the expander group name, the switch for the whole feature, the source of the
 * default adaptation mode, whether loading awaits the initial articulator run, whether the main
 * expander is used, and the default mode for AI crowns. The bootstrap module registers both as
 * singletons by class name.
 */
using HelperOnTheFlyFreeforming;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using DentalData;
using DentalConfig.ViewModels;
using DentalData.Config;

namespace DentalProcessors.ViewModels.ToothPlacement
{
  internal class InstantAnatomicToothMorphingViewModelInAICrownConfigService : IInstantAnatomicToothMorphingViewModelConfigService
  {
    private readonly ApplicationSettingsProviderCAD Settings;

    public InstantAnatomicToothMorphingViewModelInAICrownConfigService(ApplicationSettingsProviderCAD Settings)
    {
      this.Settings = Settings;
    }

    public string ExpanderGroupName => "AICrownExpanderGroup";

    public bool EnabledAtAll => Settings.CloudBackendCrownGenerationInstantAnatomicToothMorphingActive;
    /// <summary>
    /// True only when allowed and either on by default or visible in the UI, e.g. allowed, off by
    /// default and visible gives true; not allowed forces all three facet flags to false.
    /// </summary>
    public bool AbrasionFacetsEnabled => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && (Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_ActuatedByDefault || Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_UIVisible);
    public bool AbrasionFacetsActuatedByDefault => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_ActuatedByDefault;
    public bool AbrasionFacetsUIVisible => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_UIVisible;
    /// <summary>
    /// Constant; no setting affects it.
    /// </summary>
    public bool AbtrasionEnabled => true;
    public double AbrasionFacetsMaxOffset => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_StaticOffsetRange;

    /// <summary>
    /// Casts the stored integer straight to the enum without a range check, so a value that matches
    /// no member gives an undefined option and makes all three Is flags below false.
    /// </summary>
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOption => (InstantAnatomicToothMorphing_AdaptationOptions)Settings.CloudBackendCrownGenerationInstantAnatomicToothMorphingDefaultAdaptToAntagonistMode;
    public bool DefaultAdaptationOptionIsMorph => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.StandardMorphing;
    public bool DefaultAdaptationOptionIsCut => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.RemoveOnlyPenetrating;
    public bool DefaultAdaptationOptionIsNone => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.NoAdaptation;

    /// <summary>
    /// Reads the cloud-backend minimum-thickness setting, as the single-tooth class also does.
    /// </summary>
    public bool DefWithMinThicknessDefaultActiveForAICrowns => Settings.CloudBackendCrownGenerationInstantAnatomicToothMorphingMinThicknessActive;
    /// <summary>
    /// Minimum thickness is offered only outside implant planning mode.
    /// </summary>
    public bool DefWithMinThicknessEnabled => !Settings.ImplantPlanningMode;
    public bool MinThicknessSpecialHandlingEnabled => Settings.MinThicknessAllowSpecialHandling_ShowInLoadSingleTooth;

    public bool MarkTeethBelowCervicalWithFeatureLabelOnLoad => Settings.CorrectPlacementProcessorMarkToothRoot;

    /// <summary>
    /// Always true here, unlike the single-tooth class, which reads it from a setting.
    /// </summary>
    public bool RunInitialArticulatorCompletlyDuringLoad => true;

    public bool CutImprintBoundingBoxForSingleTeeth => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_CutVirtualImprintByBB;
    public bool ShowImprint => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_VirtualImprintVisibleInViewer;

    public double FreeformingROI_small => Settings.SingleToothPlacementOnTheFlyFreeformingROI_small;

    /// <summary>
    /// Always false here; the single-tooth class reads it from a setting.
    /// </summary>
    public bool UseMainExpander => false;

    public bool AllowRerunViaHotkey => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_AllowRerunViaHotkey;

    /// <summary>
    /// Same value as DefaultAdaptationOption here; the single-tooth class uses a separate setting.
    /// </summary>
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOptionForAICrowns => DefaultAdaptationOption;
  }

  internal class InstantAnatomicToothMorphingViewModelInSingleToothPlacementConfigService : IInstantAnatomicToothMorphingViewModelConfigService
  {
    private readonly ApplicationSettingsProviderCAD Settings;

    public InstantAnatomicToothMorphingViewModelInSingleToothPlacementConfigService(ApplicationSettingsProviderCAD Settings)
    {
      this.Settings = Settings;
    }

    /// <summary>
    /// The whole feature is switched by the single-tooth helper tools setting rather than the
    /// cloud-backend one.
    /// </summary>
    public bool EnabledAtAll => Settings.SingleToothPlacementOnTheFlyHelperToolsActive;

    public string ExpanderGroupName => "LoadSingleToothModelExpanderGroup";

    public bool AbrasionFacetsEnabled => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && (Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_ActuatedByDefault || Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_UIVisible);
    public bool AbrasionFacetsActuatedByDefault => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_ActuatedByDefault;
    public bool AbrasionFacetsUIVisible => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed && Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_UIVisible;
    public double AbrasionFacetsMaxOffset => Settings.SingleToothPlacementOnTheFlyHelperAbrasionFacets_StaticOffsetRange;
    public bool AbtrasionEnabled => true;

    /// <summary>
    /// Same unchecked integer-to-enum cast as in the AI-crown class, reading the single-tooth
    /// setting.
    /// </summary>
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOption => (InstantAnatomicToothMorphing_AdaptationOptions)Settings.LoadSingleToothmodelDefaultAdaptToAntagonistMode;
    public bool DefaultAdaptationOptionIsMorph => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.StandardMorphing;
    public bool DefaultAdaptationOptionIsCut => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.RemoveOnlyPenetrating;
    public bool DefaultAdaptationOptionIsNone => DefaultAdaptationOption == InstantAnatomicToothMorphing_AdaptationOptions.NoAdaptation;

    public bool DefWithMinThicknessDefaultActiveForAICrowns => Settings.CloudBackendCrownGenerationInstantAnatomicToothMorphingMinThicknessActive;
    public bool DefWithMinThicknessEnabled => !Settings.ImplantPlanningMode;
    public bool MinThicknessSpecialHandlingEnabled => Settings.MinThicknessAllowSpecialHandling_ShowInLoadSingleTooth;

    public bool MarkTeethBelowCervicalWithFeatureLabelOnLoad => Settings.CorrectPlacementProcessorMarkToothRoot;

    /// <summary>
    /// Whether loading waits for the initial articulator run comes from a setting here instead of
    /// being fixed to true.
    /// </summary>
    public bool RunInitialArticulatorCompletlyDuringLoad => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_AwaitInitialArticulator;

    public bool CutImprintBoundingBoxForSingleTeeth => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_CutVirtualImprintByBB;
    public bool ShowImprint => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_VirtualImprintVisibleInViewer;

    public double FreeformingROI_small => Settings.SingleToothPlacementOnTheFlyFreeformingROI_small;

    /// <summary>
    /// Read from a setting here, where the AI-crown class fixes it to false.
    /// </summary>
    public bool UseMainExpander => Settings.LoadSingleToothShowPositionShapeInExpander;

    public bool AllowRerunViaHotkey => Settings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_AllowRerunViaHotkey;

    /// <summary>
    /// A separate setting for AI crowns, cast to the enum with the same lack of range check.
    /// </summary>
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOptionForAICrowns => (InstantAnatomicToothMorphing_AdaptationOptions)Settings.LoadSingleToothmodelDefaultAdaptToAntagonistModeForAICrowns;
  }
}
