// Stand-in for the CAD host's application settings of the CAD programs (DentalData.ApplicationSettingsProviderCAD).
namespace DentalData
{
    public class ApplicationSettingsProviderCAD : DentalConfig.ApplicationSettingsDB
    {
        public static int CustomerID;
        public bool LibraryFolderThrowOnDirectoryError { get; set; }
        public string SurgicalGuideLibDirStaticOverride { get; set; }
        public bool AbutmentMarkerProcessorUseNewProcessor { get; set; }
        public bool AbutmentV2ChangedParametersHighlightedWithAsterisk { get; set; }
        public bool AbutmentMarkerProcessor_AllowConnectionSelection { get; set; }
        public bool AbutmentMatchingAllowWithExistingBottom { get; set; }
        public bool AbutmentMatchingAllowedWithExistingPlanningImplant { get; set; }
        public bool AbutmentMatchingAlsoVerifyAsymmetricAxisWhenReusingSupportTransformation { get; set; }
        public bool AbutmentMatchingAlwaysShowDistances { get; set; }
        public bool AbutmentMatchingCheckForCompatibleLabAnalog { get; set; }
        public string AbutmentMatchingDownloadURL { get; set; }
        public bool AbutmentMatchingEnablePartAngulationFilter { get; set; }
        public bool AbutmentMatchingIgnoreLibraryRestrictionRegexFromDentalProject { get; set; }
        public string AbutmentMatchingLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry { get; set; }
        public bool AbutmentMatchingLibraryRestrictionRegexFilterCanBeDisabled { get; set; }
        public double AbutmentMatchingMarkerOpacityDuringMatching { get; set; }
        public double AbutmentMatchingMarkerScanOpacityWhenTransparent { get; set; }
        public double AbutmentMatchingMaximalMarkerClipRatio { get; set; }
        public double AbutmentMatchingRegistrationClickMarkerRadius { get; set; }
        public bool AbutmentMatchingReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists { get; set; }
        public bool AbutmentMatchingShowDownloadURL { get; set; }
        public bool AbutmentMatchingStartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection { get; set; }
        public double AbutmentMatchingSupportOpacityDuringMatching { get; set; }
        public int AbutmentMatchingTimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching { get; set; }
        public bool ArticulatorAutoAlignmentUseRegressionPlane { get; set; }
        public bool ArticulatorAutoAlignmentUseRegressionPlane_OrthogonalizeMesialAxes { get; set; }
        public int ArticulatorAutoAlignment_UseOcclusalAxesAdditionallyFromCount { get; set; }
        public bool ArticulatorBiteforkRegistrationAllowAutomaticTiltProjectMatrixUndo { get; set; }
        public bool AutoArticulatorAdjustAnteriorPositionCloselyToIncisalGuidePin { get; set; }
        public bool AutoSaveSceneAfterSavingReconstructionsOrImportantStepts { get; set; }
        public bool BarSplitDentureForceTeethToInputWaxup { get; set; }
        public bool BridgeSplitCanSplitBars { get; set; }
        public bool BridgeSplitDisableProcessorForDentures { get; set; }
        public bool BridgeSplitEnableSetInsertionFromView { get; set; }
        public bool BridgeSplitDefaultButtonEnabled { get; set; }
        public bool ArticulatorAutoRun { get; set; }
        public bool CloudBackendCrownGenerationInstantAnatomicToothMorphingActive { get; set; }
        public int CloudBackendCrownGenerationInstantAnatomicToothMorphingDefaultAdaptToAntagonistMode { get; set; }
        public bool CloudBackendCrownGenerationInstantAnatomicToothMorphingMinThicknessActive { get; set; }
        public bool CorrectPlacementProcessorMarkToothRoot { get; set; }
        public bool LoadSingleToothShowPositionShapeInExpander { get; set; }
        public int LoadSingleToothmodelDefaultAdaptToAntagonistMode { get; set; }
        public int LoadSingleToothmodelDefaultAdaptToAntagonistModeForAICrowns { get; set; }
        public bool MinThicknessAllowSpecialHandling_ShowInLoadSingleTooth { get; set; }
        public double SingleToothPlacementOnTheFlyFreeformingROI_small { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAbrasionFacets_ActuatedByDefault { get; set; }
        public double OnTheFlyToothAbrasionMouseWheelAbrasionDelta { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAbrasionFacets_Allowed { get; set; }
        public double SingleToothPlacementOnTheFlyHelperAbrasionFacets_StaticOffsetRange { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAbrasionFacets_UIVisible { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_AllowRerunViaHotkey { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_AwaitInitialArticulator { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_CutVirtualImprintByBB { get; set; }
        public double SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateAndDisableIfMovedMilimeters { get; set; }
        public double SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateAndDisableIfRotatedDegrees { get; set; }
        public double SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateSilentIfMovedMilimeters { get; set; }
        public double SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateSilentIfRotatedDegrees { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_VirtualImprintVisibleInViewer { get; set; }
        public bool SingleToothPlacementOnTheFlyHelperToolsActive { get; set; }
        public int BridgeSplitReapplyMessageBoxOptions { get; set; }
        public int BridgeSplitTransparencyMode { get; set; }
        public string ContextMenuConfigurationFile { get; set; }
        public bool DebugAutoArticulator { get; set; }
        public bool DebugShowDataInAutoArticulator { get; set; }
        public bool DebugShowToothBowInAutoArticulator { get; set; }
        public int DebugShowToothBowInAutoArticulatorTime { get; set; }
        public bool DebugShowToothBowInAutoArticulator_UpdateValues { get; set; }
        public string ImplantLibDir { get; set; }
        public bool ImplantLibrarySortEntriesBasedOnDirectoryNameForCADProsthetic { get; set; }
        public bool ModelCreatorMode { get; set; }
        public bool NestingAlwaysEnqueueOnMergeParts { get; set; }
        public string NestingAlwaysEnqueueOnMergePartsMaterialRegex { get; set; }
        public bool SupportImplantReferenceFiles { get; set; }
        public string WizardConfigurationFile { get; set; }
        public bool CementGapBrushDisabled { get; set; }
        public bool CementGapBrushDisabledAlwaysShowTopSlider { get; set; }
        public bool CrownAdditionalSpacingLockAxialRadialEnabled { get; set; }
        public bool CrownAdditionalSpacingLockAxialRadialVisible { get; set; }
        public bool CrownAdditionalSpacingLockXY { get; set; }
        public bool CrownAdditionalSpacingMB { get; set; }
        public bool CrownBottomEditInsertionDirection { get; set; }
        public bool CrownBottomHideAntagonist { get; set; }
        public bool CrownBottomHideGingivaScan { get; set; }
        public bool CrownBottomHideShowUndercuts { get; set; }
        public bool CrownBottomHideSituScan { get; set; }
        public bool CrownBottomHideWaxupScan { get; set; }
        public bool CrownBottomInsertionDirectionWithSecondaryArrows { get; set; }
        public bool CrownBottomTestMeshTopologyAndSelfIntersectionsAtEnd { get; set; }
        public bool InlayShowBorderRunOutParam { get; set; }
        public bool ShowCrownBorderVerticalDown { get; set; }
        public bool ShowMillingDiameter { get; set; }
        public bool ShowMillingDiameterFlatToolCheckBox { get; set; }
        public bool ShowMillingDiameterFlatToolCheckBoxAutoShowIfEnabledAsConstructionParam { get; set; }
        public bool ShowMillingDiameterFlatToolCheckBoxInlay { get; set; }
        // Display mode of the insertion axes in the crown bottom step; 0 shows none.
        public int CrownBottomProcessorShowAxes { get; set; }

    }
}
