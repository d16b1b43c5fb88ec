// Stand-in for AForge.Video.NewFrameEventHandler.
namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}
