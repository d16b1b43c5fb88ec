/*
 * Drives the step where the user picks a video for upload, either through a file dialog or by
 * dropping a file on the view. Both paths run the name through the same extension check, then hand
 * the path to the video provider. The provider returns the video's properties, and their presence
 * decides IsVideoSelected. The step also builds the localized tutorial sentence with clickable
 * links to the help page, terms and privacy notice. Any link click is passed to the URL service.
 */
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Inline = System.Windows.Documents.Inline;
using Run = System.Windows.Documents.Run;
using Hyperlink = System.Windows.Documents.Hyperlink;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    internal class SmileVidUploadBrowseFileViewModel:NotifyProperty
    {
        /// <summary>
        /// Dialog filter in the WinForms format "description | patterns". It lists the same four
        /// extensions as the list below.
        /// </summary>
        private const string FilterString = "Videos Files | *.mov; *.mp4; *.avi; *.mkv";
        /// <summary>
        /// Extensions accepted by IsFileExtensionAllowed. They are compared against the lower-cased
        /// file name, so they must stay lower case.
        /// </summary>
        private readonly List<string> _allowedFileExtensions = new()
        {
            ".mov",
            ".mp4",
            ".avi",
            ".mkv"
        };
        
        private readonly IUIMessagingService _messagingService;
        private readonly ISmileVidUploadVideoProvider _videoProvider;
        private readonly IOpenUrlService _openUrlService;
        private readonly string _initialDirectory;
        private readonly string _termsAndConditionsUrl;
        private readonly string _privacyNoticeUrl;
        /// <summary>
        /// Result of the last selection attempt. It may be null after a failed attempt.
        /// </summary>
        private SmileVidUploadVideoProperties _smileVidUploadVideoProperties;
        private ICommand _previewDropCommand;
        public SmileVidUploadVideoProperties SmileVidUploadVideoProperties
        {
            get => _smileVidUploadVideoProperties;
            private set
            {
                _smileVidUploadVideoProperties = value;
                NotifyPropertyChanged();
            }
        }
        
        /// <summary>
        /// Splits the translated sentence at numbered placeholders {0}, {1}, {2}. Text between them
        /// becomes plain runs and each placeholder becomes a hyperlink from the replacement list at
        /// the same index. A new list is built on every get.
        /// </summary>
        public List<Inline> GoToVideoTutorialPageInlines
        {
            get
            {
                // index is where the next search starts in the text. itemIndex is the number of
                // the placeholder looked for next.
                var index = 0;
                var itemIndex = 0;
                var inlines = new List<Inline>();
                var text = ConfigBase.Translation["SmileDesign.SmileVid.TutorialPage.GoTo"];

                // Entry order must match the placeholder numbers in the translated text. Entry 0
                // is the help link, 1 is the terms and 2 is the privacy notice.
                var replacements = new List<(string Name, string Url)>
                {
                    (ConfigBase.Translation["SmileDesign.SmileVid.TutorialPage.Button.Text"], ConfigBase.ApplicationSettings.OnlineHelpURLPrefix + ConfigBase.Translation["SmileDesign.SmileVidUpload.OnlineHelp.PostFix"]),
                    (ConfigBase.Translation["SmileDesign.SmileVid.TutorialPage.Link.TermsAndConditions.Text"], _termsAndConditionsUrl),
                    (ConfigBase.Translation["SmileDesign.SmileVid.TutorialPage.Link.PrivacyNotice.Text"], _privacyNoticeUrl)
                };
                // Worked example: for "See {0} and {1}." the loop finds "{0}" at 4 and emits "See
                // " plus link 0, then moves index to 7. It then finds "{1}" at 12 and emits " and
                // " plus link 1, moving index to 15. "{2}" is not found, so it emits "." and
                // stops.
                while (true)
                {
                    var placeHolderId = $"{{{itemIndex}}}";
                    // Searching from index means placeholders are found only in ascending order. A
                    // "{1}" placed before "{0}" would end the loop at "{0}" and leave the
                    // remaining text unlinked, with the "{1}" shown literally.
                    var placeHolderPos = text.IndexOf(placeHolderId, index, System.StringComparison.CurrentCulture);
                    if (placeHolderPos == -1)
                    {
                        // Emits the tail after the last placeholder. This is an empty run when the
                        // text ends with a placeholder.
                        AddRun(text.Substring(index, text.Length - index));
                        break;
                    }

                    // Skips an empty run when two placeholders are adjacent or the text starts
                    // with a placeholder.
                    if (index != placeHolderPos)
                        AddRun(text.Substring(index, placeHolderPos - index));

                    AddHyperLink(replacements[itemIndex].Name, replacements[itemIndex].Url);

                    // Jumps past the placeholder, for example 3 characters for "{0}", so the next
                    // search starts after it.
                    index = placeHolderPos + placeHolderId.Length;
                    itemIndex++;
                }
                
                return inlines;

                void AddRun(string text)
                {
                    inlines.Add(new Run(text));
                }

                void AddHyperLink(string text, string url)
                {
                    var link = new Hyperlink(new Run(text));
                    // The handler captures this link's own url, so each hyperlink opens its own
                    // target.
                    link.Click += (_, _) =>
                    {
                        _openUrlService.OpenUrl(url);
                    };
                    inlines.Add(link);
                }
            }
        }

        /// <summary>
        /// The URLs and the initial directory default to empty strings. With those defaults the
        /// links are still created, and the empty URL is passed to the URL service on click.
        /// </summary>
        public SmileVidUploadBrowseFileViewModel(ISmileVidUploadVideoProvider videoProvider,
            IOpenUrlService openUrlService,
            IUIMessagingService messagingService,
            string initialDirectory = "",
            string termsAndConditionsUrl = "", 
            string privacyNoticeUrl = "")
        {
            _videoProvider = videoProvider;
            _openUrlService = openUrlService;
            _messagingService = messagingService;
            _initialDirectory = initialDirectory;
            _termsAndConditionsUrl = termsAndConditionsUrl;
            _privacyNoticeUrl = privacyNoticeUrl;
        }
        
        /// <summary>
        /// A new command is created on every get. It has no can-execute condition.
        /// </summary>
        public RelayCommand BrowseVideoFileCommand => new (_ =>
        {
            BrowseVideoFile();
        });

        private void BrowseVideoFile()
        {
            // A cancelled dialog or a rejected extension ends the browse silently, and the current
            // selection state is left as it is.
            if (!ShowFileDialog(out var path))
            {
                return;
            }
            SelectVideoFile(path);
        }

        /// <summary>
        /// Returns true only when the user confirmed the dialog and the chosen name passes the
        /// extension check. In every other case path stays empty.
        /// </summary>
        public bool ShowFileDialog(out string path)
        {
            path = string.Empty;
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = FilterString,
                Multiselect = false,
                InitialDirectory = _initialDirectory
            };

            // The dialog is owned by the WPF main window only if that window can be used as an
            // IWin32Window; otherwise null is passed and the dialog has no owner. Only Cancel is
            // treated as abort, and any other result goes on to the check below.
            if (openFileDialog.ShowDialog(Application.Current?.MainWindow as System.Windows.Forms.IWin32Window) == System.Windows.Forms.DialogResult.Cancel)
                return false;
            
            if (IsFileExtensionAllowed(openFileDialog.FileName))
            {
                path = openFileDialog.FileName;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// The match is case-insensitive on the ending of the full name. For example "Clip.MP4"
        /// passes, while "clip.mp4.txt" fails.
        /// </summary>
        public bool IsFileExtensionAllowed(string filename)
        {
            foreach (var ext in _allowedFileExtensions)
            {
                if (filename.ToLowerInvariant().EndsWith(ext))
                {
                    return true;
                }
            }
            // A rejected file shows a warning here, so every caller of this check gets the message
            // without showing its own.
            _messagingService.ShowMessageBox(
                ConfigBase.Translation["SmileDesign.SmileVid.OpenVideo.Failed.Text"],
                ConfigBase.Translation["SmileDesign.SmileVid.OpenVideo.Failed.Caption"], 
                PromptOption.Ok,
                PromptImage.Warning);
            return false;
        }

        private bool _isVideoFileSelected;

        /// <summary>
        /// Asks the provider for the video's properties and reports whether a usable video was
        /// found. The result is also stored in IsVideoSelected.
        /// </summary>
        public bool SelectVideoFile(string path)
        {
            // Cleared first so that a failed attempt leaves the flag false, even if a previous
            // video had been selected.
            IsVideoSelected = false;
            // Stored even when it is null, so the view reflects the failed attempt.
            SmileVidUploadVideoProperties = _videoProvider.GetVideoProperties(path);
            // A provider result with an empty FileName counts as a failure, just like null.
            if (SmileVidUploadVideoProperties is null || SmileVidUploadVideoProperties.FileName == string.Empty)
            {
                _messagingService.SolverenNotificationShow(
                    "SmileDesign.SmileVid.OpenVideo.Failed.Caption", 
                    "SmileDesign.SmileVid.OpenVideo.SelectVideo.Failed.Text", 
                    PromptImage.Error, 
                    true);
                return IsVideoSelected;
            }

            IsVideoSelected = true;
            return IsVideoSelected;
        }
        
        public bool IsVideoSelected
        {
            get => _isVideoFileSelected;
            set
            {
                if (_isVideoFileSelected == value) 
                    return;
                _isVideoFileSelected = value;
                NotifyPropertyChanged();
            }
        }
        
        public ICommand PreviewDropCommand {
            // Created lazily on first get, then reused. An explicit set replaces it.
            get => _previewDropCommand ?? (_previewDropCommand = new RelayCommand(HandlePreviewDrop));
            set { _previewDropCommand = value;
                NotifyPropertyChanged(); }
        }

        private void HandlePreviewDrop(object inObject)
        {
            // Anything other than a DataObject, including null, is ignored.
            if (!(inObject is DataObject obj))
                return;

            if (obj.GetFileDropList().Count <= 0)
            {
                return;
            }
            // Only the first of several dropped files is used, and the rest are ignored.
            var filename = obj.GetFileDropList()[0];
            
            // A dropped file with an unsupported extension triggers the warning box inside
            // IsFileExtensionAllowed.
            if (IsFileExtensionAllowed(filename))
            {
                SelectVideoFile(filename);
            }
        }
    }
}
