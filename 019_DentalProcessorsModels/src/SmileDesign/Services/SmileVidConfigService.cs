/*
 * Decides whether smile video upload can be offered for a jaw. It combines application settings,
 * the module license, wizard applicability of the tilt project processor, the kinds of parts the
 * jaw holds, and the cloud monitoring service. The checks short-circuit in order, so the cloud
 * query runs only after every local condition passes. It also exposes the configured wizard
 * priority.
 */
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.SmileDesign;
using DentalServices;

namespace DentalProcessors.Models.SmileDesign.Services;

internal class SmileVidConfigService : ISmileVidConfigService
{
    internal IProcessorApplicableCheckerService ProcessorApplicableCheckerService { get; }
    internal ICheckLicenseService CheckLicenseService { get; }

    public SmileVidConfigService(IProcessorApplicableCheckerService processorApplicableChecker, ICheckLicenseService checkLicenseService)
    {
        ProcessorApplicableCheckerService = processorApplicableChecker;
        CheckLicenseService = checkLicenseService;
    }

    public int SmileVideoWizardProcessorPriority => Config.ApplicationSettings.SmileVideoWizardProcessorPriority;

    public bool SmileVideoUploadCouldBePossible(IJaw jaw)
    {
        // Global settings and the license come first; a null jaw returns false before any jaw
        // member is read.
        return SmileVideoUploadGenerallyEnabled
               && jaw != null
               && TiltProjectIsNotApplicable(jaw)
               && RequiredPartsArePresent(jaw)
               && RequiredSmileDesignPartsArePresent(jaw)
               && RequiredCloudServiceIsOnline();
    }

    private bool SmileVideoUploadGenerallyEnabled
    {
        get 
        {
            // The upload setting must be on, the cloud backend not forbidden but enabled, and the
            // SmileVid module licensed.
            return Config.ApplicationSettings.SmileVideoUploadEnabled 
           && !Config.ApplicationSettings.CloudBackendForbidden 
           && Config.ApplicationSettings.CloudBackendEnabled 
           && CheckLicenseService.IsModuleActive(LicensableFeature.SmileVidFeature);
        }
    }

    private bool TiltProjectIsNotApplicable(IJaw jaw)
    {
        // Upload is refused whenever a tilt project processor is applicable in the wizard for the
        // jaw's teeth.
        return !ProcessorApplicableCheckerService.IsApplicableProcessorInWizard<DentalProcessors.Models.Interface.ITiltProjectProcessor>(jaw.Teeth);
    }

    private bool RequiredCloudServiceIsOnline()
    {
        // When this setting is off, the cloud state is never queried.
        if (Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfFeatureIsOnline)
        {
            var monitoringservice = DentalServiceFactory.MonitoringServiceInstance;
            if (monitoringservice == null)
            {
                // could not monitor -> assume not available
                return false;
            }
            // Both the upload and the generate operations must be reported available; an available
            // upload alone is not enough.
            if (monitoringservice.IsOperationAvailable(OperationIds.SmileVidUploadVideo)
                    && monitoringservice.IsOperationAvailable(OperationIds.SmileVidGenerateVideo))
            {
                // actually running
                return true;
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    private bool RequiredPartsArePresent(IJaw jaw)
    {
        // If restorations are required but the jaw has no part made from a library model (reduced
        // parts excluded), segmented or ortho-planned teeth, or ortho plan teeth, can still allow
        // upload when their own settings are on; the empty branches mean acceptance.
        if (Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresent
            && !jaw.AllPartsOfTypes(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReduced).Any())
        {
            if (Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth
                && jaw.AllPartsOfTypes(ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth).Any())
            {

            }
            else if (Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan
                     && jaw.AllPartsOfTypes(ToothPartType.OrthoplanTooth).Any())
            {
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    private bool RequiredSmileDesignPartsArePresent(IJaw jaw)
    {
        if (Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists) // smile design preconditions
        {
            // Any one of these is enough: smile design was started once (null counts as not
            // started), helper parts exist, or a smile design photo exists.
            if (!(jaw.SmileDesignWasStartedOnce.GetValueOrDefault(false)
                  || jaw.AllPartsOfTypes(ToothPartTypeCollection.SmileDesignHelperRelatedParts).Any()
                  || jaw.AllPartsOfTypes(ToothPartType.SmileDesignPhoto).Any()))
            {
                return false;
            }
        }
        return true;
    }
}
