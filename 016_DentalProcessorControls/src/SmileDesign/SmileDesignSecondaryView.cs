using System.Windows.Controls;
using DentalProcessorControls.ManualPlanning3D.ViewModels;

namespace DentalProcessorControls.SmileDesign
{
    /// <summary>
    /// The smile design's secondary view: shows its own scene beside the main one, with a
    /// <see cref="SmileDesignSecondaryViewModel"/> as data context.
    /// </summary>
    public class SmileDesignSecondaryView : UserControl
    {
        public SmileDesignSecondaryView(Scene sceneSecondary, SmileDesignSecondaryViewModel viewModel)
        {
            SceneSecondray = sceneSecondary;
            DataContext = viewModel;
        }

        public Scene SceneSecondray { get; }

        /// <summary>
        /// Lets the user turn the view's camera (or stops it).
        /// </summary>
        public void EnableRotatableCamera(bool enable)
        {
            SceneSecondray.ViewRotationByUserDisabled = !enable;
        }
    }
}
