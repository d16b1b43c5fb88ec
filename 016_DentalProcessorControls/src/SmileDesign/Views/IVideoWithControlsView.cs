/*
 * Gives a video view's initial and current rotation, width and height.
 */
namespace DentalProcessorControls.SmileDesign.Views;

public interface IVideoWithControlsView
{
    double InitialVideoRotation { get; }

    double CurrentVideoRotation { get; }

    int GetVideoWidth();

    int GetVideoHeight();
}
