/*
 * Backs a video player control. It keeps volume and mute state consistent with each other, and it
 * reads video size and rotation from a view attached once through SetView. Volume and IsMuted
 * adjust each other, and both notify the UI. The size, orientation and validation members pass
 * view-side information to bindings and event subscribers.
 */
using System;
using DentalData;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Views;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    public class VideoWithControlsViewModel : NotifyProperty
    {
        #region Members
        private string _videoFileName;
        private double _volume = 1;
        private bool _isMuted = true;

        private IVideoWithControlsView _videoWithControlsView;
        #endregion
        #region Properties

        public string VideoFileName
        {
            get => _videoFileName;
            set
            {
                _videoFileName = value;
                NotifyPropertyChanged(nameof(VideoFileName));
            }
        }

        public double Volume
        {
            get => _volume;
            set
            {
                // Changes smaller than 0.01 are ignored, so going from 0.5 to 0.505 does nothing
                // and raises no notifications.
                if (Math.Abs(_volume - value) < 0.01) return;

                // A volume of zero forces mute, and any nonzero volume unmutes. That is why
                // IsMuted is notified together with Volume.
                if (value == 0)
                {
                    _isMuted = true;
                }
                else if (IsMuted)
                {
                    _isMuted = false;
                }

                _volume = value;
                NotifyPropertyChanged(nameof(Volume));
                NotifyPropertyChanged(nameof(IsMuted));
            }
        }

        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                if (value == _isMuted) return;
                // Unmuting at zero volume first sets Volume to 1, which already clears _isMuted
                // through the Volume setter. Muted audio is therefore never left at zero after an
                // unmute.
                if (!value && Volume == 0)
                {
                    Volume = 1; // Setting the volume makes the ui unmute...
                }

                _isMuted = value;
                NotifyPropertyChanged(nameof(IsMuted));
            }
        }

        /// <summary>
        /// This needs a view from SetView first. For example, a current rotation of 90 and an
        /// initial rotation of 0 give 90.
        /// </summary>
        public int VideoRotationCorrection => Convert.ToInt32(_videoWithControlsView.CurrentVideoRotation - _videoWithControlsView.InitialVideoRotation);

        /// <summary>
        /// Each read of this property creates a new command instance.
        /// </summary>
        public RelayCommand ToggleMuteCommand => new((_) => ToggleMute());
        #endregion

        #region Methods

        private void ToggleMute()
        {
            IsMuted = !IsMuted;
        }

        public void SetView(IVideoWithControlsView view)
        {
            // Only the first view is kept, and later calls are ignored.
            if (_videoWithControlsView != null) return;
            _videoWithControlsView = view;
        }

        /// <summary>
        /// With no view attached, both dimensions read 0, so IsVideoWidthGreaterThanHeight is
        /// false.
        /// </summary>
        public int VideoWidth => _videoWithControlsView?.GetVideoWidth() ?? 0;

        public int VideoHeight => _videoWithControlsView?.GetVideoHeight() ?? 0;

        public bool IsVideoWidthGreaterThanHeight => VideoWidth > VideoHeight;

        public event Action ValidateVideoInsideTheControlViewEvent;

        /// <summary>
        /// This property is not re-notified automatically when the size changes, so callers must
        /// invoke this method.
        /// </summary>
        public void NotifyIsVideoWidthGreaterThanHeight()
        {
            NotifyPropertyChanged(nameof(IsVideoWidthGreaterThanHeight));
        }

        public void ValidateVideoInsideTheControlView()
        {
            ValidateVideoInsideTheControlViewEvent?.Invoke();
        }
        #endregion
    }
}
