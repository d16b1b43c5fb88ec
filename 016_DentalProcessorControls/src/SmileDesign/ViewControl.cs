/*
 * A measurable secondary scene view for smile design that saves a persistent screenshot of the
 * secondary scene and captions it with a translated view title.
 */
using System.Windows;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.SmileDesign
{
    public class ViewControl : MeasurableSecondarySceneViewControl
    {
        public SmileDesignSecondaryView _smileDesignSecondaryView;
        /// <summary>
        /// Yields null when the view's parent is not a FrameworkElement.
        /// </summary>
        public override FrameworkElement WpfControl => _smileDesignSecondaryView.Parent as FrameworkElement;

        public override void MakeScreenshot(ScreenshotsSettings settings)
        {
            var screenhotInformation = SceneSecondary.GenerateScreenshotPersistent(Jaw, settings, true);

            // The caption is set only on a valid screenshot; otherwise it is left untouched.
            if (screenhotInformation.IsValid)
            {
                screenhotInformation.UserDefinedCommentForCaption = ConfigBase.Translation["SmileDesign.SmileDesignSecondaryView.Title"];
            }
        }
    }
}
