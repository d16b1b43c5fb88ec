/*
 * Backs the upload progress dialog. It holds the title, the progress value, the cancel and active
 * flags, and whether a numeric progress bar is shown, and it raises change notification only when
 * a value actually changes. Cancelling is a two-step flow: the command asks the user to confirm in
 * a two-option message box. Only after confirmation does it signal the shared cancellation source,
 * mark the upload as cancelled and switch the title to a "canceling" text. The upload itself runs
 * elsewhere and observes that token.
 */
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalGUIHelper;
using DentalData.SmileDesign.Helpers;
using System.Collections.Generic;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    internal class SmileVidUploadProgressViewModel:NotifyProperty
    {
        /// <summary>
        /// Shared with the upload code. Cancelling it here is how the running upload is told to
        /// stop.
        /// </summary>
        private readonly SharedCancellationTokenSource _sharedCancellationTokenSource;
        private readonly IUIMessagingService _messagingService;
        private readonly ITranslationProvider _translationProvider;
        private string _title;
        /// <summary>
        /// Starts true, unlike the other flags, which start false.
        /// </summary>
        private bool _isViewActive = true;
        private int _uploadProgress;
        private bool _isCanceled;
        /// <summary>
        /// Fixed at construction. The setter only matters if other code changes it later.
        /// </summary>
        private bool _withNumericProgressBar;

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                NotifyPropertyChanged();
            }
        }

        public int UploadProgress
        {
            get => _uploadProgress;
            set
            {
                if (_uploadProgress == value) return;
                _uploadProgress = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsCanceled
        {
            get => _isCanceled;
            set
            {
                if (_isCanceled == value) return;
                _isCanceled = value;
                NotifyPropertyChanged();
            }
        }
        
        public bool IsViewActive
        {
            get => _isViewActive;
            set
            {
                if (_isViewActive == value) return;
                _isViewActive = value;
                NotifyPropertyChanged();
            }
        }
        
        public bool WithNumericProgressBar
        {
            get => _withNumericProgressBar;
            set
            {
                if (_withNumericProgressBar == value) return;
                _withNumericProgressBar = value;
                NotifyPropertyChanged();
            }
        }
        
        /// <summary>
        /// The constructor assigns the backing fields directly, so no change notifications are
        /// raised for the initial title and bar mode.
        /// </summary>
        public SmileVidUploadProgressViewModel(string title, bool withNumericProgressBar, SharedCancellationTokenSource sharedCancellationTokenSource, IUIMessagingService messagingService, ITranslationProvider translationProvider)
        {
            _title = title;
            _withNumericProgressBar = withNumericProgressBar;
            _sharedCancellationTokenSource = sharedCancellationTokenSource;
            _messagingService = messagingService;
            _translationProvider = translationProvider;
        }

        /// <summary>
        /// A new command is built on each get, and it can always execute.
        /// </summary>
        public RelayCommand CancelCommand => new (_ =>
        {
            Cancel();
        });
        
        private void Cancel()
        {
            // The click is logged before the confirmation, so declined cancellations are counted
            // too.
            SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "Cancel");
            // Option order matters: the dialog returns the index of the chosen item, and index 0
            // means continue.
            var optionItems = new List<MultiMessageBoxItemData>()
            {
                new MultiMessageBoxItemData(_translationProvider["SmileDesign.SmileVid.VideoUpload.ContinueUpload.Text"], string.Empty, ConfigBase.Icon["AcceptIcon"]),
                new MultiMessageBoxItemData(_translationProvider["SmileDesign.SmileVid.VideoUpload.CancelUpload.Text"], string.Empty, ConfigBase.Icon["Cancel.Icon"])
            };
            // A result of 0, which is "continue upload", leaves everything untouched. Any other
            // result proceeds to cancel.
            if (_messagingService.MultiMessageBoxShow(
                _translationProvider["SmileDesign.SmileVid.VideoUpload.Title.Cancel"],
                _translationProvider["SmileDesign.SmileVid.VideoUpload.Description.Cancel"],
                optionItems) == 0)
            {
                return;
            }
            // Both null-conditional steps make this a no-op when no shared source or inner source
            // exists. IsCanceled and Title are still updated in that case.
            _sharedCancellationTokenSource?.CancellationTokenSource?.Cancel();
            IsCanceled = true;
            Title = ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.Canceling.Text"];
        }
    }
}
