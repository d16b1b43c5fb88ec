using DentalProcessorControls.SmileDesign.ViewModels;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// Input parameters for the <see cref="SmileVid.UploadAndGenerate(UploadAndGenerateParams)"/> method.
    /// </summary>
    public record UploadAndGenerateParams
    {
        /// <summary>
        /// The whitening factor to apply to all lightness gradations of the <see cref="SmileVidToothSetupParameter.ToothSetupType"/> of each individual <see cref="SmileVidToothSetupParameter.Tooth"/>.
        /// </summary>
        public int SelectedWhiteningFactor;

        /// <summary>
        /// The rotation in degrees of the video before the <see cref="SmileVidToothSetupParameter.Tooth"/> detection.
        /// </summary>
        public int VideoRotationCorrection;

        /// <summary>
        /// The language of the disclaimer text for which to load the disclaimer text from the resources configuration of WPFCommon.
        /// </summary>
        public Language SelectedDisclaimerLanguage;

        /// <summary>
        /// One selected entry of the <see cref="SetupItemsComboBoxElements"/> collection
        /// </summary>
        public SmileVidToothSetupParameter ToothSetupParameter;

        /// <summary>
        /// Defines whether video stabilization should be applied to the input video
        /// </summary>
        public bool EnableVideoStabilization;

        /// <summary>
        /// The mode of video stabilization that should be applied to the input video
        /// </summary>
        public VideoStabilizationMode StabilizationMode;

        /// <summary>
        /// The image preprocessing settings that should be applied to the input video
        /// </summary>
        /// <remarks>Only evaluated if <see cref="StabilizationMode"/> equals <see cref="VideoStabilizationMode.IndividualContours"/>; for other stabilization modes no preprocessing settings are required.</remarks>
        public SmileVidPreprocessingSettings PreprocessingSettings;

        /// <summary>
        /// The image postprocessing settings that should be applied to the preview frame
        /// </summary>
        /// <remarks>Only evaluated if <see cref="StabilizationMode"/> equals <see cref="VideoStabilizationMode.IndividualContours"/>; for other stabilization modes no postprocessing settings are required.</remarks>
        public SmileVidPostprocessingSettings PostprocessingSettings;
    }
}
