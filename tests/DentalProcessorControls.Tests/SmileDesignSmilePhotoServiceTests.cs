/*
 * Tests two parts of the smile photo service. One is the static check that decides whether cloud
 * features could be enabled, given the global application settings. The other is the per-image
 * metadata that ties a realistic preview to the scene hash it was made for, and records which hash
 * failed under which key.
 */
using DentalData;
using DentalData.Config;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.Tests
{
    public class SmileDesignSmilePhotoServiceTests
    {
        [Fact]
        public void CloudFeatures_AreEnabledGlobally_OrPerCaseOnlyWhereTheSettingAllowsIt()
        {
            // The portal and the cloud backend are allowed and enabled. Cloud features are off
            // globally, but a per-case enable button is allowed, and the per-session allowance is
            // left unset.
            ApplicationSettings.PortalClientEnabled = true;
            ApplicationSettings.CloudBackendForbidden = false;
            ApplicationSettings.SmileDesignEnableCloudFeaturesAllowEnableInImageAlign = true;
            ApplicationSettings.CloudBackendEnabled = true;
            ApplicationSettings.SmileDesignEnableCloudFeaturesAllowForThisUserSession = null;
            ApplicationSettings.SmileDesignEnableCloudFeatures = false;
            ApplicationSettings.SmileDesignEnableCloudFeaturesAllowEnablePerCaseWithButton = true;

            // Without the per-case path the global switch decides, so the result is false.
            // Counting the per-case button makes it true.
            Assert.False(SmileDesignSmilePhotoService.IsCloudFeaturesPotentiallyEnabled(considerEnabledPerCase: false));
            Assert.True(SmileDesignSmilePhotoService.IsCloudFeaturesPotentiallyEnabled(considerEnabledPerCase: true));

            // An explicit false for the user session overrides the per-case button.
            ApplicationSettings.SmileDesignEnableCloudFeaturesAllowForThisUserSession = false;
            Assert.False(SmileDesignSmilePhotoService.IsCloudFeaturesPotentiallyEnabled(considerEnabledPerCase: true));
        }

        [Fact]
        public void RealisticPreview_MatchesOnlyTheHashItWasMadeFor_AndFailsOnlyForTheFailedHash()
        {
            // The service is built with null for its constructor argument. The calls used below
            // still succeed with it.
            var service = new SmileDesignSmilePhotoService(null);
            var image = new Image2DPart();

            // A result without a scene hash throws ArgumentNullException. A result with hash
            // "ab12" is stored on the image.
            Assert.Throws<ArgumentNullException>(() => service.SetImageRealisticPreviewMeshMetaData(image, new SmileDesignSmilePhotoService.GenerateRealisticPreviewImageResult()));
            service.SetImageRealisticPreviewMeshMetaData(image, new SmileDesignSmilePhotoService.GenerateRealisticPreviewImageResult { CurrentHashStringThatDescribesPhotoSceneStatus = "ab12" });

            // Only the exact stored hash matches, so "cd34" does not.
            Assert.True(service.IsImageRealisticPreviewHashMatching(image, "SmileDesign.RealisticPreviewImage", "ab12"));
            Assert.False(service.IsImageRealisticPreviewHashMatching(image, "SmileDesign.RealisticPreviewImage", "cd34"));

            // The failure is recorded under the key and hash given. The same hash under the
            // AlignmentOnly key is not marked as failed.
            service.SetRealisticPreviewCalculationFailed(image, "SmileDesign.RealisticPreviewImage", "ab12");
            Assert.True(service.IsRealisticPreviewCalculationFailed(image, "SmileDesign.RealisticPreviewImage", "ab12"));
            Assert.False(service.IsRealisticPreviewCalculationFailed(image, "SmileDesign.RealisticPreviewImage.AlignmentOnly", "ab12"));
        }
    }
}
