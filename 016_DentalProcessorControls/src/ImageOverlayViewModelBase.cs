namespace DentalProcessorControls
{
    /// <summary>
    /// Base of the view models of overlays drawn over a camera image (see WebcamControlViewModel.Overlay).
    /// </summary>
    public abstract class ImageOverlayViewModelBase
    {
    }
}
