// Stand-in for AForge.Video.DirectShow.VideoCapabilities: one frame size a device offers.
using System.Drawing;

namespace AForge.Video.DirectShow
{
    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }
}
