// Stand-in for the host's application settings (DentalConfig.ApplicationSettingsDB) that SylaNex.Config and Config.ApplicationSettings hold: the lab import settings as set, and the AI features' settings with working defaults.
namespace DentalConfig
{
    public class ApplicationSettingsDB : ApplicationSettingsProviderBase
    {
        public DentalNotation DentalNotation { get; set; }
        public bool ScanImport06ForceAddThirdMolarsToFullJawReconstructions { get; set; }
        public bool ScanImport06SetAntagonistsOnProjectImport { get; set; }
        public bool ScanImport06AddTeethToEmptyJawsOnProjectImport { get; set; }
        public bool ScanImport06AllowCustomAntagonistType { get; set; }
        public string ScanImport06CustomAntagonistType { get; set; }
        public bool ScanImport06ForceUseDefaultMaterialFilter { get; set; }
        public bool ScanImport06DeleteProjectInfoFileOnSuccessfulImport { get; set; }
        public bool ScanImport06DeleteDownloadedCaseFilesOnSuccessfulImport { get; set; }
        public bool ScanImport06DeleteImportInfoWhenOpeningOrderWithIncompleteDataImport { get; set; }

        public string DateTimeFormat { get; set; } = "{0:yyyy-MM-dd HH:mm}";
        public bool DebugShowTaskLimiterOutput { get; set; }
        public ApplicationSettingsDB() => VendorProductName = VendorProductVersion = VendorProductVersionAboutBoxExtended = "";
        public string PortalClientDefaultWebPortalEnvironment { get; set; } = "";
        public TimeSpan WebportalClientTotalCreditsTTLOnSuccess { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan WebportalClientTotalCreditsTTLOnFailure { get; set; } = TimeSpan.FromSeconds(10);

        public AIDesign3DPreviewExportMode AIDesign3DPreviewExportMode { get; set; } = AIDesign3DPreviewExportMode.Disabled;
        public bool AIDesignAllowCloudOperationRestarts { get; set; } = true;
        public bool AIDesignAllowForeignDataType1 { get; set; }
        public bool AIDesignAllowResubmittingFinishedProjects { get; set; }
        public TimeSpan AIDesignCancellationPendingSubmissionsSweepsDelay { get; set; } = TimeSpan.FromMilliseconds(200);
        public int AIDesignCancellationTimeoutInSeconds { get; set; } = 30;
        public int AIDesignCheckingEligibilityRetryMillis { get; set; } = 500;
        public int AIDesignCheckingEligibilityTimeoutMillis { get; set; } = 30000;
        public int AIDesignCheckingFeaturesOnlineIntervalInSeconds { get; set; } = 60;
        public bool AIDesignDownloadResults { get; set; } = true;
        public bool AIDesignDownloadResultsIgnoreVisibility { get; set; }
        public bool AIDesignDownloadResultsVisible { get; set; } = true;
        public int AIDesignIdleOperationWatchIntervalSeconds { get; set; } = 60;
        public bool AIDesignLogOriginalScansHash { get; set; }
        public int AIDesignMaxParallelCalculations { get; set; } = 4;
        public string[] AIDesignNonEligibleReconstructionsDefault { get; set; } = ["HealthyTooth"];
        public string AIDesignNonEligibleReconstructionsOverride { get; set; } = "";
        public bool AIDesignNotificationsUseCaseIdTreatmentDateFormat { get; set; }
        public bool AIDesignNotifyOnOperationStarted { get; set; } = true;
        public bool AIDesignNotifyOnOperationStarting { get; set; } = true;
        public bool AIDesignNotifyOnOperationSucceeded { get; set; } = true;
        public bool AIDesignNotifyOnSingleProjectSubmitted { get; set; } = true;
        public int AIDesignOperationStartingTimeoutSeconds { get; set; } = 600;
        public int AIDesignOperationTimeoutInSeconds { get; set; } = -1;
        public int AIDesignOperationWatchingPollIntervalInSeconds { get; set; } = 5;
        public bool AIDesignProjectDetectShortStandardFileNames { get; set; }
        public int AIDesignProjectDirectoryChangesDebounceIntervalMillis { get; set; } = 500;
        public string AIDesignQualifiedImplantTypesOverride { get; set; } = "";
        public string[] DefaultAIDesignQualifiedImplantTypes { get; set; } = [];
        public int AIDesignRunningOperationResumeTimeoutMinutes { get; set; } = 60;
        public int AIDesignRunningOperationWatchIntervalSeconds { get; set; } = 10;
        public int AIDesignStartOperationMaxRaceRetryAttempts { get; set; } = 3;
        public int AIDesignStartingOperationWatchIntervalSeconds { get; set; } = 5;
        public int AIDesignStatusChangeEventsDebounceIntervalInMilliseconds { get; set; } = 200;
        public TimeSpan AIDesignStatusWatcherComeBackOnlineDelay { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan AIDesignStatusWatcherLimiterSaturationBackoff { get; set; } = TimeSpan.FromSeconds(1);
        public TimeSpan AIDesignStatusWatcherLimiterSaturationWait { get; set; } = TimeSpan.FromSeconds(1);
        public TimeSpan AIDesignStatusWatcherMaxConcurrencyInitialDelay { get; set; } = TimeSpan.Zero;
        public TimeSpan AIDesignStatusWatcherMaxConcurrencySleep { get; set; } = TimeSpan.FromSeconds(1);
        public TimeSpan AIDesignStatusWatcherMinRescheduleInterval { get; set; } = TimeSpan.FromSeconds(1);
        public TimeSpan AIDesignStatusWatcherShutdownDrainTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan AIDesignStatusWatcherUnexpectedErrorBackoff { get; set; } = TimeSpan.FromSeconds(5);

        public bool CloudBackendConnectivityTotalCreditsShow { get; set; } = true;
        public bool CloudBackendConnectivityTotalCreditsShowClickableToWeb { get; set; }
        public int CloudBackendConnectivityTotalCreditsShowDigits { get; set; }
        public double CloudBackendConnectivityTotalCreditsShowMax { get; set; } = 9999;
        public double CloudBackendConnectivityTotalCreditsShowMin { get; set; }
        public bool CloudBackendCrownGenEnforceInterproximalContacts { get; set; }
        public bool CloudBackendCrownGenerationDoHighResStyle { get; set; }
        public bool CloudBackendCrownGenerationDoMaxDepth { get; set; }
        public string CloudBackendCrownGenerationFeatureFlags = "";
        public bool CloudBackendCrownGenerationGenerateAlternativeStyle { get; set; }
        public string CloudBackendCrownGenerationStyleAlternative { get; set; } = "";
        public string CloudBackendCrownGenerationStyleDefault { get; set; } = "default";
        public bool CloudBackendForbidden { get; set; }
        public int CloudOperationAvailabilityCheck_BatchDelayMillis { get; set; } = 100;
        public int CloudOperationAvailabilityCheck_BatchSize { get; set; } = 20;
        public int CloudThroughputMeasurementDownloadSize { get; set; } = 65536;
        public int CloudThroughputMeasurementIterations { get; set; } = 3;
        public int CloudThroughputMeasurementUploadSize { get; set; } = 65536;

        public string CrownGeneration_AcsIidPrefix { get; set; } = "";
        public int CrownGeneration_CreateJobRetryDebugThrowCount { get; set; }
        public int CrownGeneration_CreateJobRetryDelayJitterMax { get; set; } = 3;
        public int CrownGeneration_CreateJobRetryDelayLongSeconds { get; set; } = 30;
        public int CrownGeneration_CreateJobRetryDelaySeconds { get; set; } = 5;
        public TimeSpan CrownGeneration_CreateJobRetryTimeLimit { get; set; } = TimeSpan.FromMinutes(5);
        public string CrownGeneration_DefaultResidualDentitionType { get; set; } = "";
        public bool CrownGeneration_DisableCaching { get; set; }
        public double CrownGeneration_DistanceToAntagonist { get; set; }
        public double CrownGeneration_DistanceToAntagonistOcclusalOffset { get; set; }
        public double CrownGeneration_DistanceToNeighbor { get; set; }
        public double CrownGeneration_DistanceToNeighborOcclusalOffset { get; set; }
        public double CrownGeneration_DoArealInterproximalContacts { get; set; }
        public double CrownGeneration_MinThickness { get; set; }
        public double CrownGeneration_MinThicknessOcclusalOffset { get; set; }
        public bool CrownGeneration_MinThicknessOcclusalOffsetAdd { get; set; }
        public double CrownGeneration_MinThicknessSideOffset { get; set; }
        public bool CrownGeneration_MockMode { get; set; }
        public double CrownGeneration_MockMode_ExpectedDurationSeconds { get; set; } = 5;
        public int CrownGeneration_MockMode_StartStepCount { get; set; } = 1;
        public double CrownGeneration_OffsetAmount { get; set; }
        public string CrownGeneration_OutputMeshFormat { get; set; } = "stl";
        public double CrownGeneration_RequestedSurfaceDetails { get; set; }
        public TimeSpan CrownGeneration_SceneExportStatusCheckDelay { get; set; } = TimeSpan.FromSeconds(2);
        public TimeSpan CrownGeneration_SceneExportStatusCheckMaxDuration { get; set; } = TimeSpan.FromMinutes(1);
        public int CrownGeneration_SceneExportStatusPollingTimeoutSeconds { get; set; } = 10;
        public bool CrownGeneration_UseGrpc { get; set; }
        public bool CrownGeneration_VerifyJobUsingSearchApi { get; set; }
        public int CrownGeneration_Version { get; set; } = 2;

        public DentalBaseDotNet.Vec4 DicomViewControlClippingInImplantPlanningViewColorModifier { get; set; }
        public bool ArticulatorBiteforkRegistrationAllowed { get; set; }
        public bool ArticulatorJawCorrectionSmileCreator2DImageBasedAlignmentEnabled { get; set; }
        public bool CloudBackendEnabled { get; set; }
        public bool DentalProjectDoNotSetOcclusalAxesToUnregisteredJawsIfBothAreUnregistered { get; set; }
        public bool DicomViewControlVisualizeClippingInImplantPlanningView { get; set; }
        public bool DuplicateDentureTiltProjectUseHighestPriorityIfNoJawScanAndAllDentureScansAreUnregistered { get; set; }
        public bool ImplantPlanningMode { get; set; }
        public bool DicomDevelopmentMode { get; set; }
        public bool JawRegistrationProcessorResaveUnregisteredFiles_ForceAll { get; set; }
        public bool OrthoMode { get; set; }
        public bool PointCloudProcessorAvoidWindowsHangDetection { get; set; }
        public bool ProcessorAvoidWindowsHangDetection { get; set; }
        public bool SmileVideoUploadEnabled { get; set; }
        public bool SmileVideoUploadEnabledOnlyIfFeatureIsOnline { get; set; }
        public bool SmileVideoUploadEnabledOnlyIfRestorationsArePresent { get; set; }
        public bool SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan { get; set; }
        public bool SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth { get; set; }
        public bool SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists { get; set; }
        public bool StudyModelMode { get; set; }
        public bool TiltProjectIsAllowedLaterDuringProjectDesign { get; set; }
        public double AbutmentMatchingRegisterParameterMaxDistance { get; set; }
        public double AbutmentMatchingRegisterParameterOverlapFactor { get; set; }
        public double DicomViewControlClippingInImplantPlanningViewColorWeightModifier { get; set; }
        public double PointCloudReduction { get; set; }
        public int AttachmentLibraryAllowScalingDefault { get; set; }
        public int SmileVideoWizardProcessorPriority { get; set; }
        public int TiltProjectForcedHighPriority { get; set; }
        public int TiltProjectForcedHighPriorityEvenAboveBiteRegistration { get; set; }
        public string DefaultSaveExtension { get; set; }
        public string LibDir { get; set; }

        /// <summary>Makes a path below LibDir relative to it; false when it does not lie below LibDir.</summary>
        public bool LibDir_MakePathRelativeTo(ref string path, string relativeTo)
        {
            string root = System.IO.Path.GetFullPath(relativeTo ?? LibDir ?? string.Empty);
            string full = System.IO.Path.GetFullPath(path);
            if (string.IsNullOrEmpty(LibDir) && relativeTo == null || !full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return false;
            path = System.IO.Path.GetRelativePath(root, full);
            return true;
        }
    }
}
