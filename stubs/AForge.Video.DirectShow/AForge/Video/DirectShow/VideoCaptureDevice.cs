// Stand-in for AForge.Video.DirectShow.VideoCaptureDevice: a camera is a device, so this one offers no capabilities and delivers no frames.
namespace AForge.Video.DirectShow
{
    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        public event NewFrameEventHandler SnapshotFrame;

        public string Source { get; }

        public bool ProvideSnapshots { get; set; }

        public VideoCapabilities[] VideoCapabilities { get; } = Array.Empty<VideoCapabilities>();

        public VideoCapabilities[] SnapshotCapabilities { get; } = Array.Empty<VideoCapabilities>();

        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Only flags running; AForge's Start captures frames and raises NewFrame.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        public void SignalToStop()
        {
            IsRunning = false;
        }

        public void SimulateTrigger()
        {
        }
    }
}
