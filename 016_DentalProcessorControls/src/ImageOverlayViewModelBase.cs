using GalaSoft.MvvmLight;
using Size = System.Drawing.Size;

namespace DentalProcessorControls
{
    /// <summary>
    /// Base of the view models drawn over a webcam image; each new frame hands on its size.
    /// </summary>
    public abstract class ImageOverlayViewModelBase : ViewModelBase
    {
        private Size _frameSize;

        public Size FrameSize
        {
            get { return _frameSize; }
            private set { Set(ref _frameSize, value); }
        }

        public virtual void NewFrame(System.Drawing.Bitmap frame)
        {
            if (frame != null)
                FrameSize = frame.Size;
        }
    }
}
