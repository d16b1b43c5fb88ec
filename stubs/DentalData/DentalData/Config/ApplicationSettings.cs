// Stand-in for the CAD host's DentalData.Config.ApplicationSettings: static access to the current settings.
namespace DentalData.Config;

public static class ApplicationSettings
{
    public static ApplicationSettingsProviderCAD Provider { get; set; } = new();

    public static bool ForceGroupSelectorSingleColor { get; set; }
    public static bool DicomSegmentationProcessorExpertsMode { get; set; }
    public static bool ImplantPlanningWizardAutoTestSystemMode { get; set; }
    public static double DicomSegmentationProcessorSafetyDistanceToDicomObjectBorder { get; set; }
    public static double DicomSegmentationProcessorJawRidgeToSinusCavitiesJumpDistance { get; set; }
    public static bool AvoidLossOfUndoButtonRecordedChanges { get; set; }
    public static double ModelBuilderTextAttachmentDefaultSize { get; set; }
    public static double ModelBuilderTextAttachmentDefaultThickness { get; set; }
    public static double ModelBuilderTextAttachmentDefaultBackplateOutwardExtension { get; set; }
    public static bool ModelBuilderTextAttachmentUseTextboxForEditing { get; set; }
    public static bool StudyModelMode { get; set; }
    public static bool Premanufactured_AlwaysSnapModelsToScale { get; set; }
    public static bool ModelCreatorModeFinishedExitByDefault { get; set; }
    public static bool ModelCreatorModeFinishedDesignRestorationsByDefault { get; set; }
    public static bool AddRemoveMeshApplySceneMatrixFromConstructionInfo { get; set; }
    public static bool OutlineMeasurementLabels { get; set; }
    public static bool GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault { get; set; }
    public static bool GothicArchTracerAutoRegistrationUpdateViewEnabled { get; set; }
    public static bool GothicArchTracerRegistrationDoNotUseVertexColoringByDefault { get; set; }
    public static double GothicArchTracerRegistrationPointSelectionDistanceThreshold { get; set; }
    public static bool GothicArchTracerRegistrationShowDescriptionForUserSelectedPoints { get; set; }
    public static int GothicArchTracerRegistration3DSettingsNIterations { get; set; }
    public static double GothicArchTracerRegistration3DSettingsStopError { get; set; }
    public static double GothicArchTracerRegistration3DSettingsMaxDistance { get; set; }
    public static double GothicArchTracerRegistration3DSettingsOverlapFactor { get; set; }
    public static string GothicArchTracerIDIV { get; set; }
    public static bool LoadToothPartSaveHash { get; set; }
    public static double SpheresOnMeshEditInterfaceRadius { get; set; }
    public static bool CloudBackendMidasUseSetGingivaMarginFeatureLabelByGingivaMeshIntersectionAlways { get; set; }
    public static bool BiteOpeningVisualizeRotationAxis { get; set; }
    public static string DefaultToothLibrary { get; set; }
    public static string VendorProductName => Provider.VendorProductName;
    public static string VendorProductVersion => Provider.VendorProductVersion;
    public static bool MaintenanceSoftwareUpdateAllowHTMLBrowser { get; set; }
    public static bool MaintenanceSoftwareUpdateAllowRemoteBrowser { get; set; }
    public static double MaintenanceSoftwareUpdateBrowserMaxWidth { get; set; }
    public static double MaintenanceSoftwareUpdateBrowserMaxHeight { get; set; }
    public static bool MaintenanceSoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser { get; set; }
    public static bool Registration3DToolAllowManualAlignment { get; set; }
    public static bool Registration3DToolAllowFloatingPartsFeature { get; set; }
    public static bool Registration3DAllowToMoveAllVisibleObjects { get; set; }
    public static bool Registration3DToolAllowClicksOnAllVisibleObjects { get; set; }
    public static bool CompareMeshTesting { get; set; }
    public static bool ModelSegmentationConsiderSegmentedTooth { get; set; }
    public static bool DebugConstructionParamBackups { get; set; }
    public static bool DigitalWaxupModelSaveOnlyModelWithReconstructions { get; set; }
    public static double PreparationMarginSplineThickness { get; set; } = 1.0;
    public static bool HidePrototypeWarning { get; set; }
    public static bool HidePrototypeWarningInDeveloperBuilds { get; set; }
    public static bool ModelCreatorHidePrototypeWarning { get; set; }
    public static bool StudyModelHidePrototypeWarning { get; set; }
    public static double TotalProsthesisMaxProstheticBaseHeight { get; set; }
    public static bool TotalProsthesisShowMillingDiameter { get; set; }
    public static bool TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea { get; set; }
    public static bool TotalProsthesisWriteOldVersionConstructionPramsForBackwardCompatibility { get; set; }
    public static bool TotalProsthesisShowBaseBottomMaxAllowedUndercut { get; set; }
    public static bool TotalProsthesisShowBaseBottomBlockOutOffset { get; set; }
    public static bool TotalProsthesisShowBaseBottomBlockOutAngle { get; set; }
    public static bool TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine { get; set; }
    public static bool ProvisionalCrownTopConsiderSegmentedTooth { get; set; }
    public static bool ProvisionalPonticExtractInWizard { get; set; }
    public static bool ProvisionalPonticExtractInWizardRightAfterCopy { get; set; }
    public static bool AutoRun { get; set; }
    public static bool? AutoRunAdjustingOcclusionsAndContactPoints { get; set; }
    public static bool ChairsideMode { get; set; }
    public static string DefaultAttachmentLibrary { get; set; }
    public static string DefaultBoltLibrary { get; set; }
    public static string DefaultVisualizerLibrary { get; set; }
    public static string DefaultRetentionLibrary { get; set; }
    public static bool ViewShowBrushesOnMeshBar { get; set; }
    public static bool BarUseMaxAngulationAbutmentAdditionalLimit { get; set; }
    public static bool? BarAttachmentWithDifferentInsertionAxisDetectedMessage { get; set; }
    public static bool BarAttachmentAutoCheckGingivaAdaptation { get; set; }
    public static bool? BarSelectiveLaserMeltingMode { get; set; }
    public static bool ShowSupplierInfoInfo { get; set; }
    public static double SupplierInfoVisibilityDuration { get; set; }
    public static bool AllowUserCloseSupplierInfo { get; set; }
    public static bool AttachmentLfCrSgn { get; set; }
    public static bool CloudBackendCrownGenerationAllowRememberEULA { get; set; }
    public static bool CloudBackendCrownGenerationProcessorForbiddenInWizard { get; set; }
    public static bool CloudBackendCrownGenerationShowPleaseReviewMessage { get; set; }
    public static string CloudLegalDocumentEnvironment { get; set; }
    public static double SmileDesignCloudFeaturesEulaMaxHeight { get; set; }
    public static bool SmileDesignCloudFeaturesEulaExpanded { get; set; }
    public static bool SmileDesignAutoCopyColorSettingsToClipboardOnSliderChange { get; set; }
    public static bool SmileDesignBeforeAfterSliderEnabled { get; set; }
    public static bool SmileDesignEnterHelperScheme { get; set; }
    public static bool SmileDesignOpenHelperToolsIfLinesPresent { get; set; }
    public static bool SmileDesignShowAngleToReference { get; set; }
    public static bool SmileDesignSupportSmileDesignToothEffect { get; set; }
    public static bool SmileDesignUseFallbackBridgePoints { get; set; }
    public static bool SmileDesignUseFeatureDetector { get; set; }
    public static bool SmileDesignShowInWizardShowSmileSegmentation { get; set; }
    public static bool SmileDesignMultiToothSegmentationAllowed { get; set; }
    public static bool SmileDesignShowInWizardShowSmileSegmentationButOnlyIfNotAppliedYet { get; set; }
    public static bool SmileDesignShowInWizardAutoExecuteAfterProceedFromSelectNextStepOrMergeParts { get; set; }
    public static bool SmileDesignShowInWizardShowSmileSegmentationInWizardWindow { get; set; }
    public static bool SmileVideoAdvancedToothSetup { get; set; }
    public static bool SmileVideoAllowOrtho { get; set; }
    public static bool SmileVideoShowProcessingParameters { get; set; }
    public static bool SmileVideoUploadEnabled { get; set; }
    public static bool SmileVideoUploadEnabledOnlyIfFeatureIsOnline { get; set; }
    public static bool SmileVideoUploadEnabledOnlyIfRestorationsArePresent { get; set; }
    public static bool SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan { get; set; }
    public static bool SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth { get; set; }
    public static bool SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists { get; set; }
    public static bool CloudBackendEnabled { get; set; }
    public static bool CloudBackendForbidden { get; set; }
    public static string MicrosoftStoreLinkForVideoExtensionHevc { get; set; }
    public static string MicrosoftStoreLinkForVideoExtensionMpeg2 { get; set; }
    public static string SmileDesign2DColorBarCustomPresets { get; set; } = string.Empty;
    public static string SmileDesign2DGingivaColorBarCustomPresets { get; set; } = string.Empty;
    public static bool SmileDesign2DColorBarIsRotated { get; set; }
    public static bool SmileDesign2DColorBarAllowResize { get; set; }
    public static DentalConfig.DentalNotation DentalNotation { get; set; }
    public static float GroupSelectorMouseOverColorScaling { get; set; }
    public static float? GroupSelectorPartSaturationFactor { get; set; }
    public static float? GroupSelectorPartMinSaturation { get; set; }
    public static float? GroupSelectorPartMaxSaturation { get; set; }
    public static float GroupSelectorColorThreshold { get; set; }

    public static bool AbutmentMarkerProcessorUseNewProcessor => Provider.AbutmentMarkerProcessorUseNewProcessor;
    public static bool AbutmentV2ChangedParametersHighlightedWithAsterisk => Provider.AbutmentV2ChangedParametersHighlightedWithAsterisk;
    public static double OnTheFlyToothAbrasionMouseWheelAbrasionDelta => Provider.OnTheFlyToothAbrasionMouseWheelAbrasionDelta;
    public static bool AbutmentMarkerProcessor_AllowConnectionSelection => Provider.AbutmentMarkerProcessor_AllowConnectionSelection;
    public static bool AbutmentMatchingAllowWithExistingBottom => Provider.AbutmentMatchingAllowWithExistingBottom;
    public static bool AbutmentMatchingAllowedWithExistingPlanningImplant => Provider.AbutmentMatchingAllowedWithExistingPlanningImplant;
    public static bool AbutmentMatchingAlsoVerifyAsymmetricAxisWhenReusingSupportTransformation => Provider.AbutmentMatchingAlsoVerifyAsymmetricAxisWhenReusingSupportTransformation;
    public static bool AbutmentMatchingAlwaysShowDistances => Provider.AbutmentMatchingAlwaysShowDistances;
    public static bool AbutmentMatchingCheckForCompatibleLabAnalog => Provider.AbutmentMatchingCheckForCompatibleLabAnalog;
    public static string AbutmentMatchingDownloadURL => Provider.AbutmentMatchingDownloadURL;
    public static bool AbutmentMatchingEnablePartAngulationFilter => Provider.AbutmentMatchingEnablePartAngulationFilter;
    public static bool AbutmentMatchingIgnoreLibraryRestrictionRegexFromDentalProject => Provider.AbutmentMatchingIgnoreLibraryRestrictionRegexFromDentalProject;
    public static string AbutmentMatchingLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry => Provider.AbutmentMatchingLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
    public static bool AbutmentMatchingLibraryRestrictionRegexFilterCanBeDisabled => Provider.AbutmentMatchingLibraryRestrictionRegexFilterCanBeDisabled;
    public static double AbutmentMatchingMarkerOpacityDuringMatching => Provider.AbutmentMatchingMarkerOpacityDuringMatching;
    public static double AbutmentMatchingMarkerScanOpacityWhenTransparent => Provider.AbutmentMatchingMarkerScanOpacityWhenTransparent;
    public static double AbutmentMatchingMaximalMarkerClipRatio => Provider.AbutmentMatchingMaximalMarkerClipRatio;
    public static double AbutmentMatchingRegistrationClickMarkerRadius => Provider.AbutmentMatchingRegistrationClickMarkerRadius;
    public static bool AbutmentMatchingReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists => Provider.AbutmentMatchingReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists;
    public static bool AbutmentMatchingShowDownloadURL => Provider.AbutmentMatchingShowDownloadURL;
    public static bool AbutmentMatchingStartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection => Provider.AbutmentMatchingStartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection;
    public static double AbutmentMatchingSupportOpacityDuringMatching => Provider.AbutmentMatchingSupportOpacityDuringMatching;
    public static int AbutmentMatchingTimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching => Provider.AbutmentMatchingTimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching;
    public static bool AutoSaveSceneAfterSavingReconstructionsOrImportantStepts => Provider.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts;
    public static bool BarSplitDentureForceTeethToInputWaxup => Provider.BarSplitDentureForceTeethToInputWaxup;
    public static bool BridgeSplitEnableSetInsertionFromView => Provider.BridgeSplitEnableSetInsertionFromView;
    public static bool BridgeSplitDefaultButtonEnabled => Provider.BridgeSplitDefaultButtonEnabled;
    public static int BridgeSplitReapplyMessageBoxOptions => Provider.BridgeSplitReapplyMessageBoxOptions;
    public static int BridgeSplitTransparencyMode => Provider.BridgeSplitTransparencyMode;
    public static string ImplantLibDir { get => Provider.ImplantLibDir; set => Provider.ImplantLibDir = value; }
    public static bool ImplantLibrarySortEntriesBasedOnDirectoryNameForCADProsthetic => Provider.ImplantLibrarySortEntriesBasedOnDirectoryNameForCADProsthetic;
    public static bool ImplantPlanningMode { get => Provider.ImplantPlanningMode; set => Provider.ImplantPlanningMode = value; }
    public static bool DicomDevelopmentMode => Provider.DicomDevelopmentMode;
    public static string LibDir { get => Provider.LibDir; set => Provider.LibDir = value; }
    public static bool ModelCreatorMode => Provider.ModelCreatorMode;
    public static bool NestingAlwaysEnqueueOnMergeParts => Provider.NestingAlwaysEnqueueOnMergeParts;
    public static string NestingAlwaysEnqueueOnMergePartsMaterialRegex => Provider.NestingAlwaysEnqueueOnMergePartsMaterialRegex;
    public static bool SupportImplantReferenceFiles => Provider.SupportImplantReferenceFiles;
    public static bool ArticulatorBiteforkRegistrationAllowed => Provider.ArticulatorBiteforkRegistrationAllowed;

    public static string UserSettingsStorageDir { get; set; }
    public static bool SmileDesignShowQRCodeOnReports { get; set; }
    public static bool SollaDorLite { get; set; }
    public static string ToothSelectionControlRenderEffectRegExp { get; set; }
    public static List<string> ToothSelectionControlColorList { get; set; } = new();
    // ';'-separated colour names added to ToothSelectionControlColorList.
    public static string ToothSelectionControlColorListAdditional { get; set; } = "";
    public static string RenderEffectsDir { get; set; }
    public static int WebcamGCCollectAfterFrames { get; set; } = 100;
    public static bool WebcamUseAlternativeImageRetrievalMethod { get; set; }
    public static int WebcamJpegEncoderQuality { get; set; } = 90;
    public static bool ShrinkAutoBrushDialogPonticsExcludedByDefault { get; set; }
    public static bool ShrinkProcessorPartialShrinkSelectIsValueChangedRaisedByTimerToAvoidInputLag { get; set; }
    public static int ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; }
    public static bool ShrinkProcessorPartialShrinkSelectIfValueChangedRaisedByTimerUseWaitCursor { get; set; }
    public static bool ShrinkGingivaPreserveThicknessAroundTeeth { get; set; }
    public static bool SelectImplantTypeProcessorAllowManualTypes { get; set; }
    public static bool ImlantTypeManualForbiddenDueToRegulatoryMarketComplianceRequiredForAbutmentCAD { get; set; }
    public static bool SelectImplantTypeImplantTypeNoneForcePontic { get; set; }
    public static bool SelectImplantTypeProcessorAutoSaveSceneOnlyWhenWarningAppeared { get; set; }
    public static bool? SelectImplantTypeProcessorAutoSaveSceneBefore { get; set; }
    public static bool? SelectImplantTypeProcessorAutoSaveSceneAfter { get; set; }
    public static bool AutoSaveSceneOnImportantSteps { get; set; }
    public static bool SelectImplantTypeProcessorAllowedOnlyWithoutWarningCase { get; set; }
    public static bool ProductionBlankCreateSupportShowSprueEditorAllowDisconnectAfterMillingPercentage { get; set; }
    public static bool NestingSTLImportAllowSelectSecondaryTelescope { get; set; }
    public static bool NestingSTLImportAllowBar { get; set; }
    public static bool NestingSTLImportAllowWaxupSecondary { get; set; }
    public static bool NestingPartialInfoImportAllowed { get; set; }
    public static bool NestingMockupToothAllowed { get; set; }
    public static bool NestingSTLImportAllowAngulatedScrewChannels { get; set; }
    public static int NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformation { get; set; }
    public static bool NestingShowBlockDiameters { get; set; }
    public static bool NestingContentDocumentationIncludeQueueFiles { get; set; }
    public static bool NestingContentDocumentationShowFileNames { get; set; }
    public static int NestingContentDocumentationShowFileNamesKeepFolderLevels { get; set; }
    public static bool UseTransparentAsBGColorForNestingPreview { get; set; }
    public static bool NestingShowMachineSelector { get; set; }
    public static bool NestingRunCNCControlMachineSelectorDisabledInsteadOfCollapsed { get; set; }
    public static bool NestingCNCControlOnlyStartsSelectedReco { get; set; }
    public static bool NestingCNCControlExpertModeEnabled { get; set; }
    public static bool NestingAllowChangeMachineInCAMWindow { get; set; }
    public static bool NestingShowCNCButtonsHiddenInGUI { get; set; }
    public static bool NestingShowCNCButtonsHiddenInGUIEverywhere { get; set; }
    public static bool? NestingRunCNCControlShowHolder { get; set; }
    public static bool NestingRunCNCControlAllowChangeMachine { get; set; }
    public static bool NestingRunCNCCompactModeShowTools { get; set; }
    public static bool NestingRunCNCCompactModeShowStrategySelector { get; set; }
    public static bool NestingRunCNCCompactMode { get; set; }
    public static bool NestingRememberSaveStrategyParameters { get; set; }
    public static bool NestingInterop3SupportMultiPartConfigurablePerStrategy { get; set; }
    public static bool NestingInterop3SupportMultiPart { get; set; }
    public static bool NestingInterop3SupportMultiPartPerStrategyDefault { get; set; }
    public static bool NestingInterop2SupportMultiPartConfigurablePerStrategy { get; set; }
    public static bool NestingInterop2SupportMultiPart { get; set; }
    public static bool NestingInterop2SupportMultiPartPerStrategyDefault { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPathRunCNCCompactMode { get; set; }
    public static bool? NestingShowMachineShowHolder { get; set; }
    public static bool NestingMaterialBlockCreatorAllowMaterialFreeTextField { get; set; }
    public static bool NestingMaterialBlockCreatorAllowMaterialFreeTextFieldShowInMaterialControl { get; set; }
    public static double NestingMaterialBlockCreatorAllowMaterialFreeTextFieldMaxHeight { get; set; }
    public static bool Nesting3DExportShowCNCFilePath { get; set; }
    public static bool PrinterPresetRememberLastUsedSelectedPrinterPreset { get; set; }
    public static string PrinterPresetDownloadUrl { get; set; }
    public static bool LibraryManagerAllowStartExe { get; set; }
    public static bool PrinterPresetDownloadAllowUseLibraryManager { get; set; }
    public static bool IsDownloadMorePresetsEnabled { get; set; }
    public static PrinterPresetPreferredMaterialUserSettings PrinterPresetPreferredMaterialUserSettings { get; set; }
    public static bool PrinterPresetDontAskToSaveChangedPreset { get; set; }
    public static string PreferredPrinterPresetFile { get; set; }
    public static bool SceneReorientationToolEnabled { get; set; }
    public static bool CrownBottomShowUndercutLeaveWithoutApplyMessageBox { get; set; }
    public static string DebugShowAddOutline { get; set; }
    public static bool GroupSelectorBackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroupForAllSingleToothPartGroupsByDefault { get; set; }
    public static bool GroupSelectorVisualizeMouseOverFrom3D { get; set; }
    public static bool GroupSelectorVisualizeMouseOverIn3D { get; set; }
    public static bool GroupSelectorVisualizeMouseOverIn3DBringIntoView { get; set; }
    public static bool ShowToothCutView { get; set; }
    public static bool MainWindowAltKeyForShowingCADPartsEnabled { get; set; }
    public static bool SolverenOrthoMode { get; set; }
    public static bool PreoperativeRestorativeTreatmentPlanningMode { get; set; }
    public static string SolverenOrthoModeShowARTWizardIcon { get; set; }
    public static string WizardCustomBackButtonStyle { get; set; }
    public static string WizardCustomNextButtonStyle { get; set; }
    public static double? WizardCustomNavigationContentSize { get; set; }
    public static bool WizardCustomLayout { get; set; }
    public static double WizardBackground_OffsetLeft { get; set; }
    public static double WizardBackground_OffsetTop { get; set; }
    public static double WizardBackground_OffsetRight { get; set; }
    public static double WizardBackground_OffsetBottom { get; set; }
    public static int WizardButtonHeight { get; set; }
    public static int WizardButtonWidth { get; set; }
    public static int WizardButtonBorder { get; set; }
    public static bool WizardButtonNoText { get; set; }
    public static int WizardCloseButton_OffsetRight { get; set; }
    public static int WizardCloseButton_OffsetTop { get; set; }
    public static int JawMovementVisualizationRenderMode { get; set; } = 1;
    public static bool ZebrisFileParserPossible { get; set; }
    public static string ZebrisFileExtensionFilter { get; set; }
    public static double JawMovementVisualizeEstimatedRotationAxisLength { get; set; }
    public static double JawMovementVisualizeEstimatedRotationAxisDebugVisualizationRadius { get; set; }
    public static int JawMovementVisualizeEstimatedRotationAxis { get; set; }
    public static bool JawMovementAllowShowImprint { get; set; }
    public static double JawMovementAllPointsVisualizationRadiusSmall { get; set; }
    public static double JawMotionRemoveIntersectionsFromJawsIgnoreTooHighValue { get; set; }
    public static double JawMotionRemoveIntersectionsFromJawsIgnoreTooLowValue { get; set; }
    public static double ThresholdDistanceBetweenJaws { get; set; }
    public static bool RangeImageGPU { get; set; }
    public static bool JawMovement_ImprintGenerationOnGPU { get; set; }
    public static bool JawMovementVisualizeEstimatedRotationAxisDebugVisualization { get; set; }
    public static bool JawMovementPathControlRemovesIntersectionsInWizard { get; set; }
    public static bool JawMovementGenerateImprintAsync { get; set; }
    public static bool JawMovementDefaultShowDecorationMesh { get; set; }
    public static bool JawMovementDebugMarkLocation { get; set; }
    public static double JawMovementCurrentPointsVisualizationRadius { get; set; }
    public static bool JawMovementControlImprintGenerationIncludeAllByDefault { get; set; }
    public static bool JawMovementAutoClearImprintOnClose { get; set; }
    public static double JawMovementAllPointsVisualizationMinimumDistance { get; set; }
    public static bool AutoLoadJawMotionFiles { get; set; }
    public static double ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization { get; set; }
    public static double ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue { get; set; }
    public static List<string> ToothReductionPlanToolbarDefaultColumns { get; set; }
    public static uint MenuIconFrameColorCount { get; set; }
    public static double MenuColorsDarkThemeTargetContrast { get; set; }
    public static bool NestingShowVisualizeUndercutsByAngles { get; set; }
    public static bool ForceNesting { get; set; }
    public static bool UseD3DInteropForMainViewer { get; set; }
    public static bool NestingHideImportButton { get; set; }
    public static bool NestingFilterMaterialBlocksByMachine { get; set; }
    public static bool NestingLimit4AxisManualRotationsByDefault { get; set; }
    public static bool NestingShowDefaultViews { get; set; }
    public static bool NestingShowSaveButtonAsCAM { get; set; }
    public static bool NestingShowCloseButton { get; set; }
    public static bool NestingShowVisualizeUndercuts { get; set; }
    public static bool NestingShowLoadedDesigns { get; set; }
    public static bool? NestingMachineCardExpandedOnStartup { get; set; }
    public static bool NestingCardsExpandedOnStartup { get; set; }
    public static bool ShowHelpButtonInNestingWindow { get; set; }
    public static string ShowHelpButtonInNestingWindowURL { get; set; }
    public static string MaterialBlockLibraryDir { get; set; }
    public static string MaterialBlockLibraryPrototypeDir { get; set; }
    public static bool NestingMaterialBlockCreateBlankFromFileCreatePrototypesIfRequired { get; set; }
    public static bool NestingMaterialBlockCreateBlankFromFileAndExit { get; set; }
    public static bool NestingCAMSoftwareExecutableRunOnStartAllowedAtCurrentProcessStage { get; set; }
    public static bool AutoDownloadExocamAllowedAtCurrentProcessStage { get; set; }
    public static bool TiltProjectNextTriggersSetCurrentView { get; set; }
    public static bool TiltProjectResetButtonAsLinkButton { get; set; }
    public static bool TiltProjectSetCurrentViewTriggersNext { get; set; }
    public static bool AbutmentDesignMultithreadingPerTooth { get; set; }
    public static string AbutmentV2DesignLibraryDefault { get; set; }
    public static bool AbutmentEditScrewChannelsWithArrows { get; set; }
    public static string LastUsedAbutmentDesign { get; set; }
    public static bool? AbutmentValidationPremillAndImplantTransitionEnforceShapeForEmergenceProfileEditInterfaceOnAccept { get; set; }
    public static bool AbutmentValidationPremillAndImplantTransitionIgnoreForEmergenceProfileEditInterface { get; set; }
    public static bool AbutmentDesignUseAsyncAwaitPerTooth { get; set; }
    public static bool AbutmentDesignUseAsyncAwaitPerToothForSliders { get; set; }
    public static bool EmergenceProfileFinalizeActionShouldAlsoAdaptLibraryModelToBorder { get; set; }
    public static bool EmergenceProfileDesignDefomsCrown { get; set; }
    public static bool EmergenceProfileAdvancedTabAllowEditWithAbutment { get; set; }
    public static bool HideAbutmentInsertionAngleNumberOnMouseOver { get; set; }
    public static bool AbutmentEditScrewChannelsWithSecondaryArrows { get; set; }
    public static bool AbutmentEditScrewChannelsSnapToInteger { get; set; }
    public static int AbutmentEditScrewChannelsAngleDisplayDigits { get; set; }
    public static int? AbutmentDesignImplementationVersionMaxSupported { get; set; }
    public static bool ColorizeMenuIconFrames { get; set; }
    public static bool ColorizeMenuIcons { get; set; }
    public static bool RecolorMenuIcons { get; set; }
    public static bool InvertIconsInMenu { get; set; }
    public static double MenuIconFrameWidth { get; set; }
    public static bool MenuItemImageUseCache { get; set; }
    public static bool MenuItemDropdownPostponeTranslationAndStyle { get; set; }
    public static string SolverenSearchItemAndSubItemCharacterSeparator { get; set; }
    public static int SolverenSearchWindowClickInteractionCloseWindowDelay { get; set; }
    public static bool DistanceToAntagonistVisualizeAnglesToAxisAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeAnglesToAxisIsValueChangedRaisedByTimerToAvoidInputLag { get; set; }
    public static bool DistanceToAntagonistsIfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised { get; set; }
    public static bool DistanceToAntagonistsIfValueChangedRaisedByTimerForceUsingInterval { get; set; }
    public static int DistanceToAntagonistsIfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; }
    public static bool DistanceToAntagonistsIfValueChangedRaisedUseWaitCursor { get; set; }
    public static bool DistanceToAntagonistVisualizeBarDistanceToAnatomicIsValueChangedRaisedByTimerToAvoidInputLag { get; set; }
    public static bool DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised { get; set; }
    public static bool DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerForceUsingInterval { get; set; }
    public static int DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; }
    public static bool DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedUseWaitCursor { get; set; }
    public static bool DistanceToAntagonistPreferInside { get; set; }
    public static bool DistanceToAntagonistsBarToAnatomicAllowUnsignedDistance { get; set; }
    public static bool DistanceToAntagonistAngleMeasureToPlaneOfAxisByDefault { get; set; }
    public static bool AutoArticulatorOnlyStoreCombinedArticulatorResultToJaw { get; set; }
    public static bool DistanceToAntagonistShowOnlyOneDynamicCheckbox { get; set; }
    public static bool DistanceToAntagonistShowDynamicCheckbox { get; set; }
    public static bool DistanceToAntagonistVisualizePreOpOrSituAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeBarToAnatomicAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeDistanceToScanDataAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeDistanceToAbutmentAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeReductionAllowed { get; set; }
    public static bool DistanceToAntagonistVisualizeThicknessAllowed { get; set; }
    public static VisualizeDistanceModeComboBox DefaultShowDistanceModeComboBox { get; set; }
    public static IDistanceToAntagonistVisualizationMode AutoShowDistanceToAntagonistsInitialMode { get; set; }
    public static bool OrthoVirtualPreparationToothReductionVisualizationPossible { get; set; }
    public static bool OrthoMode { get; set; }
    public static bool OrthoModeAllowForRestorative { get; set; }
    public static bool VirtualPreparationToothReductionVisualizationPossible { get; set; }
    public static bool PartialFrameworkVirtualGingivaAllowOverdentureWorkflowWithoutFullDentureModuleWarnUser { get; set; }
    public static bool PartialFrameworkVirtualGingivaAutoCombineBridges { get; set; }
    public static bool ThimbleConsiderForVirtualGingivaGeneration { get; set; }
    public static bool VirtualGingivaAskToJoinManySeparatedTeeth { get; set; }
    public static bool VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFramework { get; set; }
    public static bool VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFrameworkAndPontics { get; set; }
    public static bool VirtualGingivaAskToJoinManySeparatedTeethAlwaysForPartialFrameworkButNotWithConstructionParamVirtualGingivaConnectToNextBridgeUsage { get; set; }
    public static bool VirtualGingivaConnectToNextBridgeModeConsiderations { get; set; }
    public static bool VirtualGingivaShowDebugCervBoderSpline { get; set; }
    public static bool BridgeConnectorAddViewsHorizontally { get; set; }
    public static bool BridgeConnectorAllowResetPlacement { get; set; }
    public static bool BridgeConnectorAllowResetPlacementAutoApplyAllowed { get; set; }
    public static bool BridgeConnectorAllowResetPlacementAutoApplyDefault { get; set; }
    public static bool BridgeConnectorAllowResetPlacementFullDenture { get; set; }
    public static bool BridgeConnectorAllowResetPlacementFullDentureHideBelowApproxSlider { get; set; }
    public static bool BridgeConnectorAllowToothToTooth { get; set; }
    public static bool BridgeConnectorAllowToothToToothAutoApply { get; set; }
    public static bool BridgeConnectorAllowToothToToothShowPrototypeWarning { get; set; }
    public static bool BridgeConnectorAlwaysStoreConnectorShapeType { get; set; }
    public static bool BridgeConnectorAutoOpenConnectorViews { get; set; }
    public static bool BridgeConnectorDrawThicknessTextInForeground { get; set; }
    public static bool BridgeConnectorEditInterfaceAvailable { get; set; }
    public static bool BridgeConnectorEnforceSizeConstraints { get; set; }
    public static bool BridgeConnectorGingivaConnectorDisableDeleteAllConnectors { get; set; }
    public static bool BridgeConnectorMinimumDistanceToScanDataOnBottomConsiderProstheticBaseMinThicknessUnderTeeth { get; set; }
    public static bool BridgeConnectorMinimumDistanceToScanDataOnBottomModeAllowed { get; set; }
    public static bool BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefault { get; set; }
    public static bool BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefaultForProstheticTeeth { get; set; }
    public static bool BridgeConnectorOnlyShowThicknessTextOnMouseOver { get; set; }
    public static bool BridgeConnectorSizeAndArcLengthIsHardBlock { get; set; }
    public static bool BridgeConnectorSliderAllowSmallestAndBiggestParams { get; set; }
    public static bool BridgeConnectorToothToToothObeyUserConstraintsCanBeChangedByUser { get; set; }
    public static bool BridgeConnectorToothToToothShowApplyNotification { get; set; }
    public static bool BridgeConnectorUseCrownBorderSafetyInterface { get; set; }
    public static bool BridgeConnectorViewsAllowed { get; set; }
    public static bool BridgeConnectorVisualizeLengths { get; set; }
    public static bool TotalProsthesisBridgeConnectorAllowDeleteInGingivaShapeFeature { get; set; }
    public static bool TotalProsthesisBridgeConnectorPullDownToGingiva { get; set; }
    public static double BridgeConnectorAllowResetPlacementAutoApplyTimeDelay { get; set; }
    public static double TotalProsthesisBridgeConnectorPullDownToGingivaSetGingivaOpacityMax { get; set; } = double.NaN;
    public static bool ProstheticOcclusalRimEditingAdaptOcclusalRimWhenLinkToGothicArchTracerIsActivated { get; set; }
    public static double GothicArchTracerRelativeTranslationLimitDefault { get; set; }
    public static double GothicArchTracerAbsoluteRotationAngleLimitDefault { get; set; }
    public static double ProstheticOcclusalRimEditingDefaultOpacity { get; set; }
    public static double ProstheticOcclusalRimEditingInactiveOpacity { get; set; }
    public static double ProstheticOcclusalRimEditingOpacityForAllObjectsDuringIssueVisualizationDialog { get; set; }
    public static double ProstheticGothicArchTracerEditingDefaultOpacity { get; set; }
    public static double ProstheticGothicArchTracerEditingInactiveOpacity { get; set; }
    public static List<BridgeConnectorShape> BridgeConnectorShapes { get; set; } = new();
    public static bool ProstheticToothDownloadTriggerLocalCacheRefreshAfterwards { get; set; }
    public static bool ProstheticToothLibraryManagerAllowStartExe { get; set; }
    public static bool TotalProsthesisBridgeConnectorsAllowed { get; set; }
    public static bool TotalProsthesisForceReloadAllLibrariesOnToothPlacementStart { get; set; }
    public static bool TotalProsthesisPresetsEnabled { get; set; }
    public static bool TotalProsthesisPresetsEnforceUseAndDisallowCustom { get; set; }
    public static bool TotalProsthesisPresetsUseByDefault { get; set; }
    public static bool TotalProsthesisProstheticToothPlacementAutomaticInitialPlacement { get; set; }
    public static bool TotalProsthesisProstheticToothPlacementEnableFilterableComboBox { get; set; }
    public static bool TotalProsthesisProstheticToothPlacementShowFilters { get; set; }
    public static bool TotalProsthesisProstheticToothPlacementUncheckCheckboxIfAtLeastOneOptionallyScalableToothIsNotConnected { get; set; }
    public static bool TotalProsthesisProstheticToothPlacementUncheckCheckboxIfThereAreOptionallyScalableTeethWithBridgeConnectors { get; set; }
    public static bool TotalProsthesisProstheticToothScalingDetectionOnToothPlacementStart { get; set; }
    public static string ProstheticToothDownloadURLScalablePostfix { get; set; }
    public static string ProstheticToothDownloadURLNonScalablePostfix { get; set; }
    public static int? TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndex { get; set; }
    public static double TotalProsthesisPresetsEnabledLibraryScalingFilterWPFChildrenIndexMarginOfControlBelowIfZero { get; set; } = double.NaN;
    public static string ProstheticToothDownloadURL { get; set; }
    public static string ProstheticToothLibraryRestrictionRegEx { get; set; }

    // Crown generation settings (AI cloud backend).
    public static bool AllowSaveFileForProductionForToothModelsAllowCryptoOnly { get; set; }
    public static bool AutoSaveSceneOnImportantSteps_AlsoAfterCloudCrownGeneration { get; set; }
    public static bool CloudBackendAllowAskUserToEnable { get; set; }
    public static bool? CloudBackendCrownGenerationAllTeethInJaw { get; set; }
    public static bool CloudBackendCrownGenerationAllowed { get; set; }
    public static bool? CloudBackendCrownGenerationAllowedForThisUserSession { get; set; }
    public static bool CloudBackendCrownGenerationAskToEnableCloudBackend { get; set; }
    public static bool CloudBackendCrownGenerationAutoShowDistanceToAntagonist { get; set; }
    public static bool CloudBackendCrownGenerationAutoSwitchToNewCloudResults { get; set; }
    public static bool CloudBackendCrownGenerationBackCancelKeepsNewToothParts { get; set; }
    public static bool CloudBackendCrownGenerationContinueWithSingleToothPlacementIfSingleAcceptedTooth { get; set; }
    public static bool CloudBackendCrownGenerationFindExistingJobResults { get; set; }
    public static bool CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculating { get; set; }
    public static int CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculatingDelay { get; set; }
    public static int CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculatingTestDebugCount { get; set; }
    public static bool CloudBackendCrownGenerationInstantAnatomicToothMorphingActive { get; set; }
    public static bool CloudBackendCrownGenerationInstantAnatomicToothMorphingUIVisible { get; set; }
    public static bool CloudBackendCrownGenerationLockedCrownWorkflow { get; set; }
    public static bool CloudBackendCrownGenerationLockedCrownWorkflowShowUnlockErrors { get; set; }
    public static bool CloudBackendCrownGenerationMultiRequireAllTeethMetaData { get; set; }
    public static bool CloudBackendCrownGenerationOnLoadFindExistingJobResultsSkipEULADialogWhenOnlySearching { get; set; }
    public static bool CloudBackendCrownGenerationProcessorProbeBackendCapabilitiesForScene { get; set; }
    public static string CloudBackendCrownGenerationStyleListForConstructionParam { get; set; }
    public static bool CloudBackendCrownGenerationSwitchToMyResultForAllTeethWhenItGetsAvailable { get; set; }
    public static bool CloudBackendProbeCapabilitiesForScene { get; set; }
    public static int CloudBackendProbeCapabilitiesForSceneTimeOutMSFrontEndBlocking { get; set; }
    public static int CloudBackendShowMeshReductionMode { get; set; }
    public static int CrownGenActivationMode { get; set; }
    public static bool CrownGenStyleTransferStrengthVisible { get; set; }
    public static bool CryptoMeshOutputEnforce { get; set; }
    public static bool SaveToothModelsAutomaticallyAlsoAfterCrownGeneration { get; set; }
    public static bool SaveToothModelsAutomaticallyForAllWorkflows { get; set; }
    public static bool SaveToothModelsAutomaticallyInSmileDesignWorkflows { get; set; }
    public static bool SaveSegmentedToothModels { get; set; }
    public static bool SaveSegmentedToothModelAutomatically { get; set; }
    public static bool AutoSaveSceneOnImportantSteps_AlsoAfterSmileCreator { get; set; }
    public static bool IsMouseOnlyOperation { get; set; }
    public static bool UseTouchUI { get; set; }
    public static bool UseServerResources { get; set; }

    // Mesh editor settings.
    public static bool AbutmentDesignLimitsForbidsSaveInFreeformMerged { get; set; }
    public static bool AbutmentMatchingCutoutScandataCanBeRestoredInEditMeshs { get; set; }
    public static bool ArticulatorAutoRun { get; set; }
    public static double ArticulatorRemoveIntersectionsFromJawsCancelBecauseTooHighValue { get; set; }
    public static bool AutoRunBenchmark { get; set; }
    public static bool CancelAutoDisplayOfGenericMeshesInItGeneratingProcessors { get; set; }
    public static bool FreeformAndEditScandataResaveToFile { get; set; }
    public static bool MeshEditAlwaysSelectThrough { get; set; }
    public static bool MeshEditKeepPartsVisibilityPreserved { get; set; }
    public static bool MeshEditorAllowCutAlongPolygon { get; set; }
    public static bool MeshEditorAllowResaveMergedParts { get; set; }
    public static bool MeshEditorAutoSaveSceneAfterSaveAfterChangesInWizard { get; set; }
    public static bool? MeshEditorAutoSaveSceneAfterSaveAlways { get; set; }
    public static double MeshEditorCloseHoleMaxDiameter { get; set; }
    public static bool MeshEditorPreselectCleanEdgeMode { get; set; }
    public static double PerformWaxupScanRegistrationCutDistance { get; set; }
    public static bool SaveFileToProductionDisabled { get; set; }
    public static bool ScanDataEditorExpandEditOptionsExpanderPerDefault { get; set; }
    public static bool ScanDataEditorExpandersMutuallyExclusiveInModelCreatorMode { get; set; }
    public static bool ScanDataEditorLayoutWithExpanders { get; set; }
    public static bool ScanDataEditorRemoveIntersectionsFromJaws { get; set; }
    public static double ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws { get; set; }
    public static bool? ScanDataEditorRemoveIntersectionsFromJawsAutomatic { get; set; }
    public static bool ScanDataEditorRemoveIntersectionsFromJawsAutomatic_ShowNotification { get; set; }
    public static double ScanDataEditorRemoveIntersectionsFromJawsIgnoreOnTrieButFailedValue { get; set; }
    public static double ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooHighValue { get; set; }
    public static double ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooLowValue { get; set; }
    public static bool ScanDataEditorShowCutDivideCropButtons { get; set; }
    public static bool ScanDataEditorShowNoIntersectionsRemovedNotification { get; set; }
    public static bool TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist { get; set; }
    public static bool WaxupEditorAutoSelectOverlapping { get; set; }
    public static bool WaxupEditorAutoSelectSurfaceClickMode { get; set; }
    public static double WaxupOverlappWarning_IslandAreaThreshold { get; set; }

    // Multi-tooth segmentation settings.
    public static bool AreOcclusalAxisEditingPointsShowUp { get; set; }
    public static int AutoSegmentationRepeatIntervalMilliseconds { get; set; }
    public static bool CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPC { get; set; }
    public static bool CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPCCheckMonitorMustBeAvailableOnStart { get; set; }
    public static int CloudBackendMultiToothSegmentationScanReductionTriangleCountForSlowInternet { get; set; }
    public static bool MultiToothSegmentationAllowCopyInWizard { get; set; }
    public static bool? MultiToothSegmentationAllowCopyInWizardEnabledByDefault { get; set; }
    public static bool MultiToothSegmentationAskToEnableCloudBackend { get; set; }
    public static bool MultiToothSegmentationAutoDetectionContinueSegmentationOndemand { get; set; }
    public static TeethNumberer.AutoDetectionType MultiToothSegmentationAutoDetectionType { get; set; }
    public static bool MultiToothSegmentationAutoStart { get; set; }
    public static bool MultiToothSegmentationAutoStartAllowUseScanInfo { get; set; }
    public static bool MultiToothSegmentationDisableSollaDor { get; set; }
    public static bool MultiToothSegmentationFrontalAxisVisualization { get; set; }
    public static bool MultiToothSegmentationFrontalAxisVisualizationAllowUserCorrection { get; set; }
    public static bool MultiToothSegmentationPerformAutoDetectionAllowed { get; set; }
    public static bool MultiToothSegmentationPerformAutoDetectionShowProgress { get; set; }
    public static bool MultiToothSegmentationShowAdvancedBottomGenerationParameters { get; set; }
    public static bool MultiToothSegmentationShowSkipWizardButton { get; set; }
    public static bool MultiToothSegmentationShowSkipWizardButtonThenDontAskWithMessageBox { get; set; }
    public static SequentialStepsMode MultiToothSegmentationUseSequentialCorrectionSteps_EntryMode { get; set; }
    public static string NestingStabilizerLibraryDir { get; set; }
    public static double NestingStabilizerLibraryImageRotation { get; set; }
    public static bool AddRemoveMeshApplyAllowMatchingByImplants { get; set; }
    public static double AddRemoveMeshApplyAllowMatchingByImplantsAxisWeight { get; set; }
    public static bool? AddRemoveMeshApplySceneMatrix { get; set; }
    public static bool AddRemoveMeshApplySceneMatrixAutoDetectByFileNames { get; set; }
    public static bool AddRemoveMeshApplySceneMatrixFromPartialInfo { get; set; }
    public static bool AddRemoveMeshRegistrationMoveAllPartsTogether { get; set; }
    public static double? CorrectJawMovementKeepToothPlacementFixedGingivaOpacity { get; set; }
    public static bool CorrectJawRelationAllowToKeepRelativeToothPlacementFixed { get; set; }
    public static bool CorrectJawRelationKeepOcclusionPlacementFixedExceptDesignedIfIsFullDentureOrSingleArchDentureCase { get; set; }
    public static double? CorrectJawRelationUnsegmentedJawOpacity { get; set; }
    public static bool Image2DAllowLoadingTreatmentImagesHideAllButSmileImages { get; set; }
    public static double Image2DOffsetForMultipleTreatmentImagesWithUnknownYCoordinate { get; set; }
    public static DentalBaseDotNet.Vec3 Image2DToArticulatorCoordinateSystem { get; set; }
    public static bool Image2DToArticulatorCoordinateSystemApplyInTreatmentImageDefault { get; set; }
    public static DentalBaseDotNet.Vec3 Image2DTopLeftDefault { get; set; }
    public static DentalBaseDotNet.Vec3 Image2DTopRightDefault { get; set; }
    public static bool? LoadTreatmentImages_AutoDisplaceMouthCutOut { get; set; }
    public static bool LoadTreatmentImages_AutoDisplaceMouthCutOutProjectOnRetracted { get; set; }
    public static double LoadTreatmentImages_AutoDisplaceMouthCutOutProjectOnRetracted_FurtherDisplacement { get; set; }
    public static bool LoadTreatmentImages_LoadDisplacementVectors { get; set; }
    public static bool LoadTreatmentImages_LoadDisplacementVectorsForceOntoImageAxis { get; set; }
    public static double LoadTreatmentImages_LoadDisplacementVectorsMinThreshold { get; set; }
    public static bool LoadTreatmentImages_LoadMouthShadingSettings { get; set; }
    public static bool LoadTreatmentImages_LoadSmileDesignColorDefinition { get; set; }
    public static bool LoadTreatmentImages_LoadSmileDesignColorDefinitionOnlyIfNoColorsDefinedYet { get; set; }
    public static bool LoadTreatmentImages_LoadSmileDesignFOVParameters { get; set; }
    public static double SmileDesignGingivaSpecularDefault { get; set; }
    public static string SmileDesignMouthShadingAmbientColorNameDefaultValue { get; set; }
    public static double SmileDesignMouthShadingFalloffDistanceDefaultValue { get; set; }
    public static double SmileDesignMouthShadingMaxDarkeningDefaultValue { get; set; }
    public static double SmileDesignMouthShadingStartOffsetDefaultValue { get; set; }
    public static double SmileDesignRetractedImageDepthRelativeToBackDepth { get; set; }
    public static bool AddRemoveMeshScenesRegistrationAllowVirtualJawImprint { get; set; }
    // The folder for temporary files.
    public static string TEMP { get; set; } = System.IO.Path.GetTempPath();
    // The default background colours of a viewer (top and bottom).
    public static System.Drawing.Color ViewerDefaultBackgroundColorTop { get; set; }
    public static System.Drawing.Color ViewerDefaultBackgroundColorBottom { get; set; }
    public static (System.Windows.Media.Color, System.Windows.Media.Color) GetViewerDefaultBackgroundColor()
        => (System.Windows.Media.Color.FromArgb(ViewerDefaultBackgroundColorTop.A, ViewerDefaultBackgroundColorTop.R, ViewerDefaultBackgroundColorTop.G, ViewerDefaultBackgroundColorTop.B),
            System.Windows.Media.Color.FromArgb(ViewerDefaultBackgroundColorBottom.A, ViewerDefaultBackgroundColorBottom.R, ViewerDefaultBackgroundColorBottom.G, ViewerDefaultBackgroundColorBottom.B));
    public static double ToothCutViewWidth { get; set; }
    public static double ToothCutViewHeight { get; set; }
    // 0 none, 1 discrete, 2 smooth.
    public static int ToothCutViewDefaultAutoRotationMode { get; set; }
    public static int ToothCutViewDigitsAfterDecimalPoint { get; set; }
    public static bool ToothCutViewAllowExternalCutViewManipulation { get; set; }
    public static bool ToothCutViewHideRectangleInLockedFollowMouseMode { get; set; }
    public static bool ToothCutViewHideRectangleInterior { get; set; }
    public static bool ToothCutViewHideRectangleInteriorInLockedFollowMouseMode { get; set; }
    public static bool ToothCutViewIntersectionLinesAlwaysOpaque { get; set; }
    public static bool ToothCutViewRotationOnArrowDoubleClickEnabled { get; set; }
    public static bool ToothCutViewShowIntersectionLineInMainViewer { get; set; }
    public static bool ToothCutViewRenderIntersectionLinesWithBorder { get; set; }
    public static bool ToothCutViewRenderIntersectionLinesWithAutoAdaptBorder { get; set; }
    public static double ToothCutViewIntersectionLineBorderWidth { get; set; }
    public static bool ToothCutViewAddAdditionalViewerObjects { get; set; }
    public static bool DrawViewerGridInForeground { get; set; }
    public static bool ShowHideObjectsWithMouseButtonClicksUseMiddle { get; set; }
    public static bool ShowSolverenSearchWindowInsteadOfContextMenuIn3DViewer { get; set; }
    public static bool ViewerAnimateViewChanges { get; set; }
    public static bool CloudBackendCrownGenerationAllowTriggerFromMarginDetection { get; set; }
    public static bool CloudBackendCrownGenerationAllowTriggerFromMarginDetectionEvenWhenCrownGenDisabled { get; set; }
    public static bool CloudBackendCrownGenerationAllowTriggerFromMarginDetectionEvenWhenOffline { get; set; }
    public static bool CloudBackendCrownGenerationAllowTriggerFromMarginDetectionWhenAnatomicPartsExist { get; set; }
    public static bool CloudBackendCrownGenerationAllowTriggerFromMarginProbeCapabilitiesForScene { get; set; }
    public static bool DuplicateDentureApplyMarginButtonEnabled { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAI { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAIAsSpline { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAIAsSplineAlsoAsDetect { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAIAsSplineAlsoAsDetectButSwitchToCorrectByDefault { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAIWarnUser { get; set; }
    public static bool PreparationMarginAllowUseImportedMarginFromAIWhileInMarginDetection { get; set; }
    public static bool PreparationMarginAutoHideAllOtherParts { get; set; }
    public static bool PreparationMarginColorBacksides { get; set; }
    public static bool PreparationMarginDefaultTabDetectForInlaysEvenInDigitalImpressionScans { get; set; }
    public static bool PreparationMarginDefaultToDrawTabForDigitalImpressionScans { get; set; }
    public static bool PreparationMarginDefaultToDrawTabForVeneers { get; set; }
    public static bool PreparationMarginDetectionUserHasToClickActionButtonToEnableAction { get; set; }
    public static bool PreparationMarginDetectorAutoStart { get; set; }
    public static bool PreparationMarginDigitalImpressionFreedrawUseCurvature { get; set; }
    public static bool PreparationMarginHideBackfaces { get; set; }
    public static bool PreparationMarginHideUpDown { get; set; }
    public static bool PreparationMarginImportedMarginAlwaysInDetectTab { get; set; }
    public static bool PreparationMarginNonDigitalImpressionFreedrawUseCurvature { get; set; }
    public static bool PreparationMarginProcessorShowToothNumbers { get; set; }
    public static bool PreparationMarginRememberMagnetic { get; set; }
    public static bool PreparationMarginRememberTab { get; set; }
    public static bool PreparationMarginRepairAutoSaveToToothScanFile { get; set; }
    public static bool PreparationMarginRepairAutoSaveToToothScanFileAlwaysIntoProjectDir { get; set; }
    public static bool PreparationMarginRepairAutoSaveToToothScanFileEvenIfOriginalScanDoesNotExist { get; set; }
    public static bool PreparationMarginSegmentAndHideNeighbors { get; set; }
    public static bool PreparationMarginSetViewFromTop { get; set; }
    public static bool PreparationMarginZoomToPreparation { get; set; }
    public static bool PreparationMargingDetectorSpecialLighting { get; set; }
    public static bool PreparationMargingDetectorSpecialLightingWithInsertionAxis { get; set; }
    public static bool TouchScreenOneFingerRotationModeShowButton { get; set; }
    public static int PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode { get; set; }
    public static int PreparationMarginDefaultTab { get; set; }
    public static bool? PreparationMarginDetectorForceShowDrawPanel { get; set; }
    public static int PreparationMarginHeuristicToothNumberCheck { get; set; }
    public static double PreparationMarginControlPointMovePointByUserDistanceRange { get; set; }
    public static double PreparationMarginControlPointRemovePointByUserDistanceRange { get; set; }
    public static double PreparationMarginDetectorMouseClickMaxError { get; set; }
    public static double PreparationMarginDetectorMouseClickReferenceAngleDeg { get; set; }
    public static double PreparationMarginRepairColorMapInterval { get; set; }
    public static double AnimateViewTransitionDuration { get; set; }
    public static ScanDataAdditionalImageHelper.ShowMode ScanDataAdditionalImageViewerShowMode { get; set; }
    public static bool CopyAndPasteExtractionModesEnabled { get; set; }
    public static bool CopyAndPasteExtractionModesEnabled_OnlyInExpert { get; set; }
    public static bool CopyAndPasteLibraryModelEnabled { get; set; }
    public static bool CopyAndPasteInlayModelEnabled { get; set; }
    public static bool CopyAndPasteWaxupEnabled { get; set; }
    public static bool CopyAndPasteLibraryModelSTRGClickEnabled { get; set; }
    public static bool CopyAndPasteDontShowBridgeHintWithoutBridgesInProject { get; set; }
    public static bool CopyAndPasteNoMarginTab { get; set; }
    public static bool CopyAndPasteInstantSegmentationRakes { get; set; }
    // Above 0 copying reconstructions is forced on, 0 lets the user choose, below 0 it is off.
    public static int CopyAndPasteToothCanCopyReconstructions { get; set; }
    // -1 for none, else the index of the target type; the control reads it at index + 1.
    public static int CopyAndPasteDefaultTargetType { get; set; }
    public static bool DebugCopyAndPasteShowRedoButton { get; set; }
    public static bool VirtualToothExtractionAllowChangeCollapseGingivaDirection { get; set; }
    public static bool AlwaysShowExtendedPlacementDialog { get; set; }
    public static bool UnitTestMode { get; set; }
    public static bool IsInSelfTest { get; set; }
    public static double ProstheticToothModelEditorBrushSizeMinValue { get; set; }
    public static float SmoothToothModelFinalPassSelfIntersectionTest_StrictnessGeometricalAlteration { get; set; }
    public static float SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMaximumCollapseCostRatio { get; set; }
    public static float SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMeshSymmetricalTopologyPreservation { get; set; }
    public static float SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMeshTopologicalAlteration { get; set; }
    public static float SmoothToothModelFinalPassSelfIntersectionTest_StrictnessMinimumEdgeLengthRatio { get; set; }
    public static float SmoothToothModelFirstPassEdgeCollapse_StrictnessGeometricalAlteration { get; set; }
    public static float SmoothToothModelFirstPassEdgeCollapse_StrictnessMaximumCollapseCostRatio { get; set; }
    public static float SmoothToothModelFirstPassEdgeCollapse_StrictnessMeshSymmetricalTopologyPreservation { get; set; }
    public static float SmoothToothModelFirstPassEdgeCollapse_StrictnessMeshTopologicalAlteration { get; set; }
    public static float SmoothToothModelFirstPassEdgeCollapse_StrictnessMinimumEdgeLengthRatio { get; set; }
    public static double TotalProsthesisToothModelEditorAcceptableQualityLossAboveCervicalBorder { get; set; }
    public static double TotalProsthesisToothModelEditorAcceptableQualityLossForAllOtherParts { get; set; }
    public static double TotalProsthesisToothModelEditorAcceptableQualityLossForChewingSurface { get; set; }
    public static double TotalProsthesisToothModelEditorAcceptableQualityLossForFissure { get; set; }
    public static bool TotalProsthesisToothModelEditorEnableTriangulationTab { get; set; }
    public static double TotalProsthesisToothModelEditorHighQualityAroundFissureUpToThisDistance { get; set; }
    public static double TotalProsthesisToothModelEditorMaxEdgeCollapseLengthAboveCervicalBorder { get; set; }
    public static double TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForAllOtherParts { get; set; }
    public static double TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForChewingSurface { get; set; }
    public static double TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForFissure { get; set; }
    public static double TotalProsthesisToothModelEditorMaxEdgeCollapseLengthIgnoringQualityLoss { get; set; }
    public static bool TotalProsthesisToothModelEditorRepairTriggerVisualizationAfterwards { get; set; }
    public static bool TotalProsthesisToothModelEditorResavePrereducedLibrariesForThisAnatomicPartAfterToothModelInitialMatrixSinceLastEditorChange { get; set; }
    public static bool TotalProsthesisToothModelEditorShowAdvancedParametersOnOptimizeTriangulationButton { get; set; }
    public static bool TotalProsthesisToothModelEditorShowFreeformMode { get; set; }
    public static bool TotalProsthesisToothModelEditorShowScalingMode { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnAboutBlankHolderIdentifierOrSlotIdDefined { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnAboutBlankHolderIdentifierOrSlotIdNotDefined { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnAboutDefinedBlankHolderAlignmentMatrix { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnAboutMissingBlankHolderAlignmentMatrix { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnOnSaveAboutMeshProblems { get; set; }
    public static bool TotalProsthesisToothModelEditorWarnOnSaveAboutMeshSelfIntersections { get; set; }

    // Translating a library path of a scene made by another installation is the host's: a path that exists stays as it is.
    public static bool LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref string path, Jaw jaw, bool checkExists) =>
        !string.IsNullOrEmpty(path) && (!checkExists || System.IO.File.Exists(path) || System.IO.Directory.Exists(path));
    public static double DefaultViewAngle1 { get; set; }
    public static double DefaultViewAngle3 { get; set; }
    public static double DefaultViewAngle4 { get; set; }
    public static bool PortalClientEnabled { get; set; }
    public static string RealisticPreviewImageNameGingivaDesign { get; set; }
    public static bool SmileDesignAlwaysPlaceImagesOnStart { get; set; }
    public static bool SmileDesignAlwaysPlaceImagesOnStartIfMouthIsTooClose { get; set; }
    public static double SmileDesignAlwaysPlaceImagesOnStartIfMouthIsTooCloseDistance { get; set; }
    public static bool SmileDesignApplyMouthShadingOnPreview { get; set; }
    public static bool SmileDesignCloudFeaturesDontShowEULABoxAgain { get; set; }
    public static bool SmileDesignEnableCloudFeatures { get; set; }
    public static bool SmileDesignEnableCloudFeaturesAllowEnableInImageAlign { get; set; }
    public static bool SmileDesignEnableCloudFeaturesAllowEnablePerCaseWithButton { get; set; }
    public static bool? SmileDesignEnableCloudFeaturesAllowForThisUserSession { get; set; }
    public static bool SmileDesignEnableFaceScan { get; set; }
    public static string SmileDesignRealisticPreviewFileName { get; set; }
    public static string SmileDesignRealisticPreviewFileNameAlignmentOnly { get; set; }
    public static string SmileDesignRealisticPreviewFileNameInitialResto { get; set; }
    public static string SmileDesignRealisticPreviewFileNameOrthoResto { get; set; }
    public static double SmileDesignSmileImageOnlyUpperLowerOffset { get; set; }
    public static double SmileDesignSmilePhotoServiceBaseLineHeight { get; set; }
    public static double SmileDesignSmilePhotoServiceBaseLineWidth { get; set; }
    public static double SmileDesignSmilePhotoServiceGingivaHighThickness { get; set; }
    public static double SmileDesignSmilePhotoServiceGingivaLowThickness { get; set; }
    public static int SmileDesignSmilePhotoServiceGingivaLatitudeResolution { get; set; }
    public static int SmileDesignSmilePhotoServiceGingivaLongitudeResolution { get; set; }
    public static bool ProductionBlankAddAllowedAreaToViewer { get; set; }
    public static bool ProductionBlankAllowForBlankSizeCheckingWorkflowAllowOthers { get; set; }
    public static bool ProductionBlankAllowedBlankDistanceEnforceAfterUserChanges { get; set; }
    public static bool? ProductionBlankCreateSupport { get; set; }
    public static bool ProductionBlankCreateSupportAsyncDebug { get; set; }
    public static bool ProductionBlankCreateSupportUpdateDuringMeshChange { get; set; }
    public static bool ProductionBlankDefaultMaterialFilterPrefersExistingSelection { get; set; }
    public static bool ProductionBlankIgnoreMachineCollidersWhenItsNotASlotHolder { get; set; }
    public static bool ProductionBlankInitialPositioningAlwaysPreferDistalAxis { get; set; }
    public static double ProductionBlankOverrideAllowedBlankDistance { get; set; } = double.NaN;
    public static bool ProductionBlankProcessorExportBlanksToDebugFile { get; set; }
    public static bool ProductionBlankProcessorNestingLibraryDisabled { get; set; }
    public static bool ProductionBlankProcessorShowHolders { get; set; }
    public static bool ProductionBlankVisualizeInvalidPlacementOnBlank { get; set; }
    public static bool ProductionBlankWarnUserIfProductionBlankWasNotDefined { get; set; }
    public static bool ProductionBlankCreateSupportShowSprueEditor { get; set; }
    public static bool ProductionBlankCreateSupportShowSprueEditorOnAcceptWithInvalidOrMissingSupports { get; set; }
    public static bool ProductionBlankShowWarningsForIncompatibleMaterialColors { get; set; }
    public static bool ProductionBlankAllowToSelectBlankThatDoesNotMatchMaterialNameFilter { get; set; }
    public static bool ProductionBlankAllowToSelectBlankThatDoesNotMatchMaterialNameFilterIsHardBlock { get; set; }

    public static int SpaceRulerDisplayDecimals2D { get; set; }
    public static double SpaceRulerSurfaceAngleNormalRadius { get; set; }
    public static bool SpaceRulerTouchScreenBehaviorFilterMouseEvents { get; set; }
    public static bool SpaceRulerOnlyOnObjectsWithTriangles { get; set; }
    public static bool SpaceRulerOnlyOnObjectsWithTriangles_AllowDicom { get; set; }
    public static bool SpaceRulerNearestPointPairButton { get; set; }
    public static bool SpaceRulerAllowMillingDiameter { get; set; }
    public static bool IsSingleInstanceModeActivated { get; set; }
    public static bool NestingAllowImportOfExternalPlacement { get; set; }
    public static bool NestingAllowImportOfExternalPlacementAllowChangeMachineInFullNesting { get; set; }
    public static bool NestingAllowImportOfExternalPlacementAllowChangeMachineInFullNestingButOnlyIfNoBlankIsLoaded { get; set; }
    public static bool NestingAllowImportOfExternalPlacementAskUser { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankCreationAutoAccept { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoShowToolPath { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankHideBlankLibrary { get; set; }
    public static string NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrDefault { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankOverrideMaterialBlockLotNrEnabledAndRequired { get; set; }
    public static bool NestingAllowImportOfExternalPlacementBlankScaleFactorMustBeConfirmedInStandardNesting { get; set; }
    public static bool NestingAllowImportOfExternalPlacementRequireAvailableMachineInFullNesting { get; set; }
    public static bool NestingAllowImportOfExternalPlacementSingleToothBlankSkipMultiToothImport { get; set; }
    public static bool NestingAllowImportOfExternalPlacementWhenLoadingToFullNesting { get; set; }
    public static bool NestingAllowMultipleCAMWindows { get; set; }
    public static bool NestingAllowPreformBlankDentureNesting { get; set; }
    public static bool NestingAllowRestartToolCalculationAfterAutomaticCancel { get; set; }
    public static bool NestingAlwaysCreateSupportsOnAddToNesting { get; set; }
    public static bool NestingAlwaysPreselectAColorIfMaterialColorListIsPresent { get; set; }
    public static bool NestingAlwaysPreselectAColorIfMaterialColorListIsPresentButNotWithExistingBlankThatHasColor { get; set; }
    public static bool NestingAutoSaveOnClosing { get; set; }
    public static bool NestingLoadCNC_APT_Temp_Files { get; set; }
    public static bool NestingMaterialBlockCreatePrototypesOnLoadIfRequired { get; set; }
    public static string NestingQueueDir { get; set; }
    public static bool NestingQueueReflectChangesToNesting { get; set; }
    public static bool NestingQueueWatchFileSystem { get; set; }
    public static bool NestingQueueWatchFileSystemSingleInstanceMode { get; set; }
    public static bool NestingShowAddRemoveMesh { get; set; }
    public static bool NestingShowEditReconstructionControl { get; set; }
    public static bool NestingShowEditReconstructionControlOnDataImport { get; set; }
    public static bool NestingShowLoadImage2DTool { get; set; }
    public static bool NestingShowMachineSelectorChangeWarnings { get; set; }
    public static bool NestingShowMaterialBlockLibraryOnStartup { get; set; }
    public static bool NestingShowNestingQueueOnStartup { get; set; }
    public static bool NestingShowRegistrationTool { get; set; }
    public static bool NestingShowSpaceRuler { get; set; }
    public static bool NestingViewClipPlaneSelector { get; set; }
    public static string ShowDentalRenderEffectControlKey { get; set; }
    public static bool ShowViewerBackgroundSettingsControl { get; set; }
    public static bool NestingAllowAutoDetectInCAM { get; set; }
    // The placement control (CorrectPlacementProcessorControlNew): chain mode, on-the-fly freeforming and its symmetry options.
    public static bool ChainModeResetUseBackupInfo { get; set; }
    public static bool ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed { get; set; }
    public static bool IATM_IgnoreCopyAndPasteRestorations { get; set; }
    public static bool IATM_Symmetry_Active { get; set; }
    public static bool IATM_Symmetry_ApplicableToSegmentedTeeth { get; set; }
    public static bool IATM_Symmetry_EnforceFrontSymmetryActive { get; set; }
    public static bool IATM_Symmetry_EnforceFrontSymmetryActiveByDefault { get; set; }
    public static bool IATM_Symmetry_KeepExactPlaneSymmetryActive { get; set; }
    public static bool IATM_Symmetry_KeepExactPlaneSymmetryActiveByDefault { get; set; }
    public static bool IATM_Symmetry_KeepExactScaleActive { get; set; }
    public static bool IATM_Symmetry_KeepExactScaleActiveByDefault { get; set; }
    public static bool IATM_Symmetry_KeepExactShapeActive { get; set; }
    public static bool IATM_Symmetry_KeepExactShapeActiveByDefault { get; set; }
    public static bool IATM_Symmetry_KeepRelativeScaleActive { get; set; }
    public static bool IATM_Symmetry_KeepRelativeScaleActiveByDefault { get; set; }
    public static bool IATM_Symmetry_MirrorDuringScalingOnlyActive { get; set; }
    public static bool IATM_Symmetry_ShowPrototypeDevelopmentOptions { get; set; }
    public static bool OnTheFlyCuttingWithAntagonistActive { get; set; }
    public static bool OnTheFlyDeformationWithAntagonistActive { get; set; }
    public static bool OnTheFlyUIActivateDeformationWithAntagonistByDefault { get; set; }
    public static bool OnTheFlyUIActivateDeformationWithMinThicknessByDefault { get; set; }
    public static bool OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly { get; set; }
    public static bool OrthoRestorativeCreateOrthoModelsShowButtonInCorrectPlacementUpdatesModifiedParts { get; set; }
    public static bool VirtualPreparationAllowAutoGenerateMinThicknessMarkerForLibraryModelOrAnatomicPontic { get; set; }
    public static bool VirtualPreparationAllowAutoGenerateMinThicknessMarkerForLibraryModelOrAnatomicPonticShowSlider { get; set; }
    public static bool DC_STUDIENVERSION { get; set; }
    public static int IATM_Symmetry_DefaultPlaneSymmetryMode { get; set; }
    // The opacity of the symmetry controls hidden behind teeth, 0.0 to 1.0.
    public static double IATM_Symmetry_OccludedControlsOpacity { get; set; }
    // The tab of the placement control used last.
    public static int CorrectPlacementProcessorControlNewLastTabIndex { get; set; }
    public static bool MergePartsShowProceedToProductionRunStandAloneNesting { get; set; }
    public static bool? MergePartsShowProceedToProduction { get; set; }
    public static bool MergePartsProceedToProductionRunStandAloneNestingExecutableUsingProjectDirAsWorkingDirectory { get; set; }
    public static bool MergePartsProceedToProductionRunStandAloneNestingExecutableRunMinimized { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockShowExpertModeButtonAbortResults { get; set; }
    public static bool MergedPartsSaveSceneByDefault { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockShowProceedToProductionButton { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockShowDoneButton { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockShowExpertModeButton { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockInWizardHideSaveSceneForContinue { get; set; }
    public static bool MergePartsLaserMeltingDisabledForDebugging { get; set; }
    public static bool MergePartsLaserMeltingShowOpenEdgesWarning { get; set; }
    public static bool MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors { get; set; }
    public static bool MergePartsShowErrorMessageAsNotification { get; set; }
    public static bool MergePartsShowEnqueueMessageBoxForLocalProductionExternal { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockShowMessageBoxCSD { get; set; }
    public static bool MinThicknessShowWarningOnRemainingError { get; set; }
    public static bool AutoRunReportProcessorExceptionsAsCrashReports { get; set; }
    public static bool MinThicknessShowWarningOnRemainingErrorIsHardBlock { get; set; }
    public static bool BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockAlwaysAllow3DPrintMode { get; set; }
    public static bool? TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintMode { get; set; }
    public static bool TotalProsthesisAllowMergeToMonoblockInWizardAlwaysAutoStart { get; set; }
    public static string MergePartsProceedToProductionRunStandAloneNestingExecutable { get; set; }
    public static string MergePartsProceedToProductionRunStandAloneNestingExecutableArguments { get; set; }
    public static string FilenameTemplate { get; set; }
    public static string ReconstructionFilenameMarker { get; set; }
    public static string OutputDisabledFileExtensionMarker { get; set; }
    public static string ExternalNestingQueueDir { get; set; }
    public static string TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintModeMaterialRegex { get; set; }

    // Whether the implant planning shows its debug helpers.
    public static bool ImplantPlanningDebugMode { get; set; }
    // Where implant libraries are downloaded from.
    public static string ImplantLibraryDownloadURL { get; set; }
    // The ortho restorative placement (OrthoRestorativesCorrectPlacementProcessorControl): whether the user is asked before
    // restorative models are created, and which steps follow it in the ortho wizard (gingiva design: 0 never, 1 after the ortho
    // plan's placement only, above 1 also for teeth with a gingiva dentin wall).
    public static bool OrthoRestorativeCreateOrthoModelsAskUser { get; set; }
    public static bool SolverenOrthoModeShowFreeformToothAfterOrthoRestorativesCorrectPlacementProcessor { get; set; }
    public static int SolverenOrthoModeShowOrthoGingivaDesignAfterOrthoRestorativesCorrectPlacementProcessor { get; set; }
    public static int SolverenOrthoModeShowOrthoGingivaDesignAfterFreeformOrthoRestoratives { get; set; }
    public static bool SmileDesignEnableGingivaGenerationSliders { get; set; }

    // The ortho virtual setup (OrthoVirtualSetupViewModel) and its FIPOS (cloud tooth alignment) flow.
    public static bool OrthoRestorativeTriggerCorrectPlacementAfterVirtualSetup { get; set; }
    public static bool OrthoRestorativeTriggerFreeformAfterVirtualSetup { get; set; }
    public static bool OrthoSaveToothModels { get; set; }
    public static bool OrthoSaveToothModelsAfterVirtualSetup { get; set; }
    public static double OrthoVirtualToothSetupAnatomicTargetOpacity { get; set; } = double.NaN;
    public static int OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterationRotPhi { get; set; }
    public static int OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterationRotTheta { get; set; }
    public static int OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterations { get; set; }
    public static double OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesOverlapFactor { get; set; }
    public static double OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesStopError { get; set; }
    public static bool OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesUseNearestMeshComponent { get; set; }
    public static int OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesVisualizationType { get; set; }
    public static bool OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModels { get; set; }
    public static bool OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModelsAlsoAllPonticsInSameJaw { get; set; }
    public static bool OrthoVirtualToothSetupGenerateOrthoReducedToothAutoDestroyWhenPlacementChanged { get; set; }
    public static bool OrthoVirtualToothSetupGenerateVirtualPulpaProtectionZone { get; set; }
    public static float OrthoVirtualToothSetupOpacityOfOtherJaw { get; set; }
    public static float OrthoVirtualToothSetupSegmentedToothFadeOut { get; set; }
    public static double OrthoVirtualToothSetupSegmentedToothOpacity { get; set; } = double.NaN;
    public static bool OrthoVirtualToothSetupShowMovedTeethNotifications { get; set; }
    public static bool OrthoVirtualToothSetupShowMovedTeethNotificationsIfMismatchToParameter { get; set; }
    public static bool OrthoVirtualToothSetupWhenOnlyInitialToothSetupsAreThereDoNotGenerateOrthoRestos { get; set; }
    public static bool OrthoVirtualToothSetupWhenOnlyInitialToothSetupsAreThereRemoveNewOrthoPlannedTooth { get; set; }
    public static bool SolverenOrthoAllowSkipToothNumberMismatchSolving { get; set; }
    public static bool SolverenOrthoAutomaticFiposExport { get; set; }
    public static bool SolverenOrthoAutomaticFiposImport { get; set; }
    public static bool SolverenOrthoFiposProcessorResultsAreReadOnly { get; set; }
    public static bool SolverenOrthoModeAdvancedFunctionsAllowed { get; set; }
    public static bool SolverenOrthoModeCloudIntegrationAllowed { get; set; }
    public static int SolverenOrthoOverwriteFiposFlow { get; set; }
    public static bool SolverenOrthoRotateJawOnSelection { get; set; }
    public static bool SolverenOrthoSAFiposAlwaysSubmitRestos { get; set; }
    public static bool ToolbarShowDefaultViewsZoomsToFullScene { get; set; }
    public static bool AllowArticulatorPlanesTool { get; set; }
    public static bool ArticulatorAllowMarkTeethBySituWaxupScans { get; set; }
    public static bool ArticulatorIgnoreAttachmentsInSimulation { get; set; }
    public static bool ArticulatorIgnoreSituScans { get; set; }
    public static bool ArticulatorIgnoreWaxupScans { get; set; }
    public static double ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValueAutoArticulatorMode { get; set; }
    public static bool ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblems_ResolveByMovingOtherJawPersistently { get; set; }
    public static double ArticulatorRemoveIntersectionsFromJawsIgnoreTooLowValue { get; set; }
    public static double ArticulatorResolveIntersectionsByMovingOtherJawPersistently_EnforceGap { get; set; }
    public static bool ArticulatorRetrusionEnabledByDefault { get; set; }
    public static bool ArticulatorRetrusionEnabledByDefaultForBiteSplints { get; set; }
    public static bool ArticulatorSettingsLoadFromToothConstructionParams { get; set; }
    public static bool ArticulatorSettingsLoadFromToothConstructionParamsAlwaysUseProjectOrDefault { get; set; }
    public static bool ArticulatorSettingsLoadFromToothConstructionParamsOverrideArticulatorParameters { get; set; }
    public static bool? ArticulatorSettingsMoveLowerJawByDefault { get; set; }
    public static bool ArticulatorShowHelperPlanesCheckbox { get; set; }
    public static bool ArticulatorSupportRemoveIntersections { get; set; }
    public static double ArticulatorSupportRemoveIntersectionsIgnoreDistanceVisualizationThreshold { get; set; }
    public static bool ArticulatorSupportTreatmentOptionFocusMode { get; set; }
    public static bool ArticulatorUseModelPartsAsScanData { get; set; }
    public static bool Articulator_ImprintGenerationOnGPU { get; set; }
    // NaN: the articulator starts with the whole scene in view instead of a view angle.
    public static double DefaultViewAngleOnStartArticulator { get; set; } = double.NaN;
    public static double DefaultViewAngleOnStartArticulatorUpDownValue { get; set; }
    public static bool? GroupSelectorSupportTreatmentOptionFocusMode { get; set; }
    public static bool JawMovementDataLoadPossible { get; set; }
    public static bool JawMovementIgnoreGenericVisualisationOnTiltProject { get; set; }
    public static bool SelfTestRestartAfterEachSuccessfulTestedScene { get; set; }
    public static bool SingleArchDentureArticulatorAlwaysDontRemoveGapBetweenTeeth { get; set; }
    // The answer given instead of asking how to resolve intersections of total prostheses (null: ask).
    public static int? TotalProsthesisAutoResolveArticulatorIntersections { get; set; }
    public static bool TotalProsthesisPreferToAdaptUpperJawInArticulator { get; set; }
    public static string NestingDefaultMaterialBlock { get; set; }
    public static int NestingProcessorControlUseSplashScreenType { get; set; }
    public static bool NestingProcessorFromCADAlwaysEnqueues { get; set; }
    public static bool NestingPreloadLibraryOnStartOfNormalCADInBackground { get; set; }
    public static bool NestingPageCADMeshesToIncreaseRAMTotalProsthesis { get; set; }
    public static bool NestingPageCADMeshesToIncreaseRAM { get; set; }
    public static bool NestingEditReconstructionAllowAddPreparationMarginOnWelnodorConstructions { get; set; }
    public static bool NestingSupportPremillAbutmentsSTLImport { get; set; }
    public static bool NestingSupportPremillAbutments { get; set; }
    public static bool NestingEditReconstructionAllowEditPreparationMarginOnWelnodorConstructions { get; set; }
    public static bool NestingEditReconstructionAllowAddPreparationMargin { get; set; }
    public static bool AutoAdjustUseAnatomicDeformationApproximal { get; set; }
    public static bool DuplicateDentureFreeFormProcessorSkipApproximalWarningOnConnectedTeeth { get; set; }
    public static bool FreeFormPresetsAllowToChangeDeformationRegionsSize { get; set; }
    public static bool FreeformAbutmentAlwaysRestrictMaximumHeight { get; set; }
    public static double FreeformAdaptPonticsToGingivaMaxDistanceFromClickedPointToBottom { get; set; }
    public static bool FreeformAdaptWarnIfWaxupUnadapted { get; set; }
    public static bool FreeformCutAllIntersectionsAsLinkButton { get; set; }
    public static bool? AttachmentInFreeformAllowFixTopology { get; set; }
    public static bool AttachmentShowUnsignedAttachmentsWarnings { get; set; }
    public static bool FreeformGingivaPaintAndPullAutoDeactivateThicknessVisualization { get; set; }
    public static bool FreeformGingivaVisualizeThicknessPerDefault { get; set; }
    public static double FreeformPaintAndPullDeformWeightStatic { get; set; }
    public static bool FreeformUseAbutmentImplantTransitionCollider { get; set; }
    public static bool? FreeformWarnIfApproximalAdaptationMissing { get; set; }
    public static bool? FreeformWarnIfBiteSplintTopAdaptationMissing { get; set; }
    public static bool? FreeformWarnIfGingivaAdaptationMissing { get; set; }
    public static bool? FreeformWarnIfStaticOcclusalAdaptationMissing { get; set; }
    public static bool MinThicknessAllowSpecialHandling_CheckIntersectionsAfterFreeforming { get; set; }
    public static bool MinThicknessAllowSpecialHandling_FreeformAutoAdjustAgain { get; set; }
    public static bool MinThicknessShowWarningOnRemainingErrorIsHardBlockEvenInNormalFreeform { get; set; }
    public static bool OverpressDesignModeDisabled { get; set; }
    public static bool PremillAbutmentsUseCollidersDeformPossible { get; set; }
    public static bool PremillAbutmentsUseCollidersDuringFreeform { get; set; }
    public static bool PremillAbutmentsUseCollidersDuringFreeformOptional { get; set; }
    public static bool SaveToothModelsAutomaticallyForbidden { get; set; }
    public static string ShrinkProcessorDeformationWeightsBackupMetadataName { get; set; }
    public static int ThimbleCrownAdaptGingivaAskUser { get; set; }
    public static bool ThimbleCrownAdaptGingivaAskUserStopAfterDone { get; set; }
    public static bool ThimbleCrownBottomTriggerFreeformVirtualGingivaAgain { get; set; }
    public static bool TotalProsthesisFreeformProcessorSkipApproximalWarningOnConnectedTeeth { get; set; }
    public static bool? TotalProsthesisProstheticToothFreeformAutoTrim { get; set; }
    public static bool TotalProsthesisProstheticToothFreeformAutoTrimAllowNoAsAnswer { get; set; }
    public static bool TotalProsthesisToothPocketConsiderConnectors { get; set; }
    public static bool TotalProsthesisToothPocketConsiderConnectorsAlsoAfterMergingInParallel { get; set; }
    public static bool TotalProsthesisToothPocketConsiderConnectorsAskAfterFreeformMerged { get; set; }
    public static List<int> TotalProsthesisToothPocketConsiderConnectorsBridgeMeshInRunningFreeform { get; set; } = new();
    public static bool NestingStampOutReconstructionIrreversibleOnlyWhenInCNCFile { get; set; }
    public static bool SmileDesignLoadCustomToothModelConsiderSegmentedTeethForPlacement { get; set; }
    public static bool SmileDesignLoadBridgeAllowLoadRemainingTeeth { get; set; }
    public static bool SmileDesignModelLibraryShowCopySegmentedSelection { get; set; }
    public static bool SmileDesignAllowToFixScanAxisOcclusal { get; set; }
    public static bool SmileDesignAllowViewerGridInSecondaryViews { get; set; }
    public static bool SmileDesignUndoRedoRestoreOldToothLibraryName { get; set; }
    public static bool SmileDesignOutlineModePreferSmileImage { get; set; }
    public static bool SmileDesignSyncSecondaryVisualOptionsVisible { get; set; }
    public static bool SmileDesignOrientationLockCheckBoxVisible { get; set; }
    public static bool SmileDesignSollaDorShowSituScanOutline { get; set; }
    public static string IconsDir { get; set; } = string.Empty;
    public static string SmileDesignLogoDefaultFileNameDark { get; set; } = string.Empty;
    public static string SmileDesignLogoDefaultFileNameLight { get; set; } = string.Empty;
    public static bool SmileDesignGenerateReportAutomatically { get; set; }
    public static int SmileDesignGenerateReportAutomaticallyDelayMS { get; set; }
    public static bool SmileDesignAllowOrthoTreatmentReport { get; set; }
    public static bool SmileDesignExportScreenshotsToSmileCreatorReport { get; set; }
    public static bool OrthoCreateOrderButtonAlwaysClickable { get; set; }
    public static System.Drawing.Color SmileDesignReportBackColorDark { get; set; }
    public static System.Drawing.Color SmileDesignReportBackColorLight { get; set; }
    public static string SmileDesignReportDraftTextDarkThemeColor { get; set; }
    public static string SmileDesignReportDraftTextLightThemeColor { get; set; }
    public static double SmileDesignRestoOrthoIdealToothMassLossRatio { get; set; }
    public static bool SmileDesignSpawnDialogIfSollaDorPhotoNotPresentInReport { get; set; }
    public static bool? SmileDesignWindowPDFAutoShowAfterExport { get; set; }
    public static bool SolverenOrthoEnableAutomaticUploadOfRestorativeFeedback { get; set; }
    public static bool UseRandomPatientId { get; set; }
}
