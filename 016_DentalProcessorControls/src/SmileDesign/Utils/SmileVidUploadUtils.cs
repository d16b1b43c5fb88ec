using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalProcessors;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using WPFToothSelectionControlv2;
using DentalProcessorControls.SmileDesign.Utils;
using System.Windows.Threading;
using DentalServices;

#nullable enable

namespace DentalProcessorControls.SmileDesign.Utils
{
    public class SmileVidUploadUtils {


        
        /// <summary>
        /// Checks run in order and the first failure returns false. Settings are read before the
        /// jaw, so a null jaw only matters once they pass.
        /// </summary>
        public static bool SmileVideoUploadCouldBePossible(DentalData.IJaw? jaw) {

            if (!ApplicationSettings.SmileVideoUploadEnabled) {
                return false;
            }
            
            if (!DentalProcessorDLL.SmileDesignSupported) {
                return false;
            }

            // Forbidden overrides enabled, so both flags must allow the backend.
            if (ApplicationSettings.CloudBackendForbidden || !ApplicationSettings.CloudBackendEnabled) {
                // no backend integration means no video upload
                return false;
            }

            // The null test must stay first so Teeth is never read on a null jaw.
            if (jaw == null || jaw.Teeth.Count == 0 || jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw).Count == 0) {
                // no scan data -> no video upload
                return false;
            }

            if (TiltProjectProcessor.TiltProjectRequiredInWizward(jaw.Teeth)) {
                // tilt project must be created before design doc generation
                return false;
            }

            // Stays false unless restorations or an enabled alternative qualify the jaw.
            bool enableVideoUpload = false;
            // When the setting is off, or restorations exist, the else branch makes the jaw
            // eligible. The segmented-tooth and OrthoPlan alternatives only apply when the setting
            // is on and nothing is restored.
            if (ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresent &&
                    !jaw.AllPartsOfTypes(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReduced).Any()) {

                // no restorations planned in Dental System
                if (
                    ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth &&
                        jaw.AllPartsOfTypes(
                            ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth).Any()) {
                    // check if segmented tooth exists
                    enableVideoUpload = true;
                }
                
                // treatment plan exists
                // and the only configuration option we support for this Dental System version
                // is that OrthoPlan exists
                // the alternative would be that at least ArchwireSelectionAscendingTypes altough
                // it is ArchwireSelection but the ArchwireSelection can never exist without an
                // OrthoPlan -> so no use to add it here.
                else if (
                    ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan &&
                    jaw.AllPartsOfTypes(ToothPartType.OrthoPlan).Any()) {

                    // check if OrthoPlan exists
                    enableVideoUpload = true;
                }
            }
            else {

                // restorations planned -> where always eliglble to enable upload
                enableVideoUpload = true;
            }

            if (!enableVideoUpload) {
                // Dental System is not taking part in this jaw information -> so no, we are not able to trigger the smile video upload
                return false;
            }

            // Any one of three signs is enough: smile design started (anything but true counts as
            // not started), helper parts, or Face2D parts.
            if (ApplicationSettings.SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists) {

                // some face2D will help :). or at least the Dental System must have been used somehow.
                if (jaw.SmileDesignWasStartedOnce != true &&
                        !jaw.AllPartsOfTypes(ToothPartTypeCollection.SmileDesignHelperRelatedParts).Any() &&
                        !jaw.AllPartsOfTypes(ToothPartType.Face2dRelated).Any()) {
                    
                    return false;
                }
            }
            
            // Both the upload and the generate operation must be reported available. A missing
            // monitoring service counts as offline.
            if (ApplicationSettings.SmileVideoUploadEnabledOnlyIfFeatureIsOnline) {

                var monitoringService = DentalServiceFactory.MonitoringServiceInstance;

                if (monitoringService == null) {

                    return false;
                }

                // check if SmileVid operations are available
                if (!monitoringService.IsOperationAvailable(OperationIds.SmileVidUploadVideo) ||
                    !monitoringService.IsOperationAvailable(OperationIds.SmileVidGenerateVideo)) {
                
                    return false;
                }
            }

            return true;
        }
    }
}
