/*
 * An empty view model for the face guide overlay that adds nothing to ImageOverlayViewModelBase.
 */
namespace DentalProcessorControls
{
    public class FaceGuideOverlayViewModel : ImageOverlayViewModelBase
    {
        public FaceGuideOverlayViewModel()
        {
        }
    }
}
