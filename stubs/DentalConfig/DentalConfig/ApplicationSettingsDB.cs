// Stand-in for the CAD host's application settings of the CAD program (DentalConfig.ApplicationSettingsDB), read through
// Config.ApplicationSettings.
namespace DentalConfig
{
    public class ApplicationSettingsDB : ApplicationSettingsProviderBase
    {
        public DentalBaseDotNet.Vec4 DicomViewControlClippingInImplantPlanningViewColorModifier { get; set; }
        public bool ArticulatorBiteforkRegistrationAllowed { get; set; }
        public bool ArticulatorJawCorrectionSmileCreator2DImageBasedAlignmentEnabled { get; set; }
        public bool CloudBackendEnabled { get; set; }
        public bool CloudBackendForbidden { get; set; }
        public bool DentalProjectDoNotSetOcclusalAxesToUnregisteredJawsIfBothAreUnregistered { get; set; }
        public bool DicomViewControlVisualizeClippingInImplantPlanningView { get; set; }
        public bool DuplicateDentureTiltProjectUseHighestPriorityIfNoJawScanAndAllDentureScansAreUnregistered { get; set; }
        public bool ImplantPlanningMode { get; set; }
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
