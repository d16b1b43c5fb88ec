// Stand-in for the CAD host's DentalData.IInstantAnatomicToothMorphingHelper, the on-the-fly tooth morphing (abrasion, adaptation to the antagonist, freeforming) of placed teeth.
using DentalBaseDotNet;
using HelperOnTheFlyFreeforming;

namespace DentalData;

public interface IInstantAnatomicToothMorphingHelper : IDisposable
{
    bool OnTheFlyModuleActive_Abrasion { get; }
    bool OnTheFlyModuleActive_DeformWithAntagonist { get; }
    bool OnTheFlyModuleActive_FeatureDeformation { get; }
    bool OnTheFlyModuleActive_SpecialScaling { get; }

    bool OnTheFly_FeatureDeformation_Actuated { get; set; }
    OnTheFlyMode_ToothFeatureFreeform OnTheFly_ToothFeatureFreeform_Mode { get; set; }
    double OnTheFly_ToothFeatureFreeform_ROI_Size { get; set; }
    OnTheFlyMode_Scaling SpecialScaling { get; set; }
    double OnTheFly_AverageConstructionParamStaticDistanceToAntagonist { get; }

    bool AnyTeethWithActive_Abrasion(bool frontOrPremolar);
    bool AnyTeethWithActive_DeformWithAntagonist2(JawType jaw);
    bool AnyTeethWithActive_DeformWithMinThickness(JawType jaw);
    bool AnyTeethWithActive_FeatureDeformation();

    void SetOptions(JawType jaw, bool deformWithAntagonist, bool cutWithAntagonist, bool deformWithMinThickness, bool abrasionFacets);
    void UpdateAbrasion_AllTeeth(double ratioChange, bool frontOrPremolar, bool timed);
    void AbrasionFacets_OffsetAntagonist_Static(double offset);
    void AbrasionFacets_OffsetAntagonist_Dynamic(double offset);
    void UpdateDeformation_AllTPs();
    void FreeformTP(ViewerObject viewerObject, ref Matrix4 relativeMatrix);
    void TPIs_ResetAntagonistToType(JawType antagonistJaw, OnTheFlyAntagonistInfoType type);
    bool Reinit_Dynamic_Antagonists(OnTheFlyMode_DynamicAntagonistType type, bool cutToBoundingBox, bool showImprint, bool showImprintInViewer);
    bool Reinit_MinThicknessData();
    void OnTheFly_OnBeforeBackup_StoreMetaData(ToothPart part);
    void OnTheFly_MarkUndoRedoDone();
    void OnTheFlyHelperToolsTabSelected(bool selected);
    void OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e);
    void OnViewerKeyUp(object sender, System.Windows.Forms.KeyEventArgs e);
}
