/*
 * Read-only configuration for instant anatomic tooth morphing. It covers whether the feature is
 * enabled at all, its expander group, abrasion and abrasion facet availability and defaults, and
 * default adaptation options for normal and AI crowns. It also covers min-thickness settings and
 * articulator, imprint and freeforming settings.
 */
using HelperOnTheFlyFreeforming;

namespace DentalProcessors.ViewModels.Interface.ToothPlacement;


public interface IInstantAnatomicToothMorphingViewModelConfigService
{
    bool EnabledAtAll
    {
        get;
    }
    string ExpanderGroupName
    {
        get;
    }
    public bool AbrasionFacetsUIVisible
    {
        get;
    }
    public bool AbtrasionEnabled
    {
        get;
    }
    /// <summary>
    /// The default adaptation option is also offered as three flags, for morph, cut and none.
    /// </summary>
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOption
    {
        get;
    }
    public bool DefaultAdaptationOptionIsMorph
    {
        get;
    }
    public bool DefaultAdaptationOptionIsCut
    {
        get;
    }
    public bool DefaultAdaptationOptionIsNone
    {
        get;
    }
    /// <summary>
    /// AI crowns get their own min-thickness default and, below, their own default adaptation
    /// option.
    /// </summary>
    bool DefWithMinThicknessDefaultActiveForAICrowns
    {
        get;
    }
    bool DefWithMinThicknessEnabled
    {
        get;
    }
    public bool MarkTeethBelowCervicalWithFeatureLabelOnLoad
    {
        get;
    }
    public bool AbrasionFacetsEnabled
    {
        get;
    }

    bool MinThicknessSpecialHandlingEnabled
    {
        get;
    }
    bool AbrasionFacetsActuatedByDefault
    {
        get;
    }
    /// <summary>
    /// Maximum offset for abrasion facets, with a separate flag for whether they are on by default.
    /// </summary>
    double AbrasionFacetsMaxOffset
    {
        get;
    }
    bool RunInitialArticulatorCompletlyDuringLoad
    {
        get;
    }
    bool CutImprintBoundingBoxForSingleTeeth
    {
        get;
    }
    bool ShowImprint
    {
        get;
    }
    /// <summary>
    /// Size of the small freeforming region of interest; no large size is configured here.
    /// </summary>
    public double FreeformingROI_small
    {
        get;
    }
    public bool UseMainExpander
    {
        get;
    }
    public bool AllowRerunViaHotkey
    {
        get;
    }
    public InstantAnatomicToothMorphing_AdaptationOptions DefaultAdaptationOptionForAICrowns
    {
        get;
    }
}
