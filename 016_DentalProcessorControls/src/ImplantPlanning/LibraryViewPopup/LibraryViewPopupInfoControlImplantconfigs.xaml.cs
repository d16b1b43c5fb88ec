/*
 * Shows the details of the selected implant library entry in a popup panel, with the control
 * acting as its own binding source. UpdateLibraryInfos reads an ImplantConfig and an optional
 * PartInfo, formats the lengths and diameters, and copies the results into properties. Each
 * property setter raises PropertyChanged so the XAML bindings refresh. Two derived flags,
 * HasInfoReferenceColor and IsInfoCommentVisible, are set inside the setters of the colour and the
 * comment. The navigation button clicks are passed on as events, and the link button opens the
 * stored manufacturer URL.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig.Utils;
using DentalConfig.ViewModels;
using DentalData;
using DentalData.LibraryPartInfoNS;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Interaction logic for LibraryViewPopupInfoControlImplantconfigs.xaml
    /// </summary>
    public partial class LibraryViewPopupInfoControlImplantconfigs : UserControl, ILibraryViewPopupInfoControl<ImplantConfig>, INotifyPropertyChanged
    {
        /// <summary>
        /// Built once per instance from the configured popup background colour and exposed
        /// read-only for binding.
        /// </summary>
        private readonly Brush _backgroundColorBrush =
            new SolidColorBrush(Config.ColorParams.GetColorWPF("LibraryViewPopupBackground"));

        public Brush BackgroundColorBrush
        {
            get { return _backgroundColorBrush; }
        }

        private string _infoManufacturerURL;

        public string InfoManufacturerURL
        {
            get { return _infoManufacturerURL; }
            set
            {
                _infoManufacturerURL = value;
                RaisePropertyChanged("InfoManufacturerURL");
            }
        }

        private string _infoManufacturer;

        public string InfoManufacturer
        {
            get { return _infoManufacturer; }
            set
            {
                _infoManufacturer = value;
                RaisePropertyChanged("InfoManufacturer");
            }
        }

        private string _infoSystem;

        public string InfoSystem
        {
            get { return _infoSystem; }
            set
            {
                _infoSystem = value;
                RaisePropertyChanged("InfoSystem");
            }
        }

        private string _infoPartName;

        public string InfoPartName
        {
            get { return _infoPartName; }
            set
            {
                _infoPartName = value;
                RaisePropertyChanged("InfoPartName");
            }
        }

        private string _infoOrderNumber;

        public string InfoOrderNumber
        {
            get { return _infoOrderNumber; }
            set
            {
                _infoOrderNumber = value;
                RaisePropertyChanged("InfoOrderNumber");
            }
        }

        private Brush _infoReferenceColor;

        public Brush InfoReferenceColor
        {
            get { return _infoReferenceColor; }
            set
            {
                _infoReferenceColor = value;
                RaisePropertyChanged("InfoReferenceColor");
                // The flag is recomputed on every colour set and announced after the colour
                // itself, so a binding on the flag never lags behind the brush.
                _hasInfoReferenceColor = _infoReferenceColor != null;
                RaisePropertyChanged("HasInfoReferenceColor");
            }
        }

        private bool _hasInfoReferenceColor;

        public bool HasInfoReferenceColor
        {
            get { return _hasInfoReferenceColor; }
        }

        private string _infoImplantLength;

        public string InfoImplantLength
        {
            get { return _infoImplantLength; }
            set
            {
                _infoImplantLength = value;
                RaisePropertyChanged("InfoImplantLength");
            }
        }

        private string _infoPlatform;

        public string InfoPlatform
        {
            get { return _infoPlatform; }
            set
            {
                _infoPlatform = value;
                RaisePropertyChanged("InfoPlatform");
            }
        }

        private string _infoBody;

        public string InfoBody
        {
            get { return _infoBody; }
            set
            {
                _infoBody = value;
                RaisePropertyChanged("InfoBody");
            }
        }

        private string _infoComment;

        public string InfoComment
        {
            get { return _infoComment; }
            set
            {
                // Visibility depends only on null. An empty string, which UpdateLibraryInfos
                // assigns when there is no part info, still counts as visible.
                IsInfoCommentVisible = value != null;
                _infoComment = value;
                RaisePropertyChanged("InfoComment");
            }
        }

        private bool _isInfoCommentVisible;

        public bool IsInfoCommentVisible
        {
            get { return _isInfoCommentVisible; }
            set
            {
                _isInfoCommentVisible = value;
                RaisePropertyChanged("IsInfoCommentVisible");
            }
        }

        private BitmapSource _infoManufacturerLogo;

        public BitmapSource InfoManufacturerImage
        {
            get { return _infoManufacturerLogo; }
            set
            {
                _infoManufacturerLogo = value;
                RaisePropertyChanged("InfoManufacturerImage");
            }
        }

        private bool IsSmallerImplantInfoBox
        {
            get { return false; }
        }

        public LibraryViewPopupInfoControlImplantconfigs()
        {
            this.InitializeComponent();
            this.DataContext = this;
            DentalConfig.VisualTreeConfigurator.Walk(this); //don't call before base.DataContext = this,
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The button only acts on a non-empty URL. When UpdateLibraryInfos ran without part
            // info it stored "", so a click then does nothing.
            var linkString = InfoManufacturerURL;
            if (!string.IsNullOrEmpty(linkString))
            {
                ProcessFactory.Start(linkString);
            }
        }


        /// <summary>
        /// Both navigation events are raised with the original sender and RoutedEventArgs. A click
        /// with no subscriber is ignored.
        /// </summary>
        public event EventHandler OnFirstNavigationButton;

        private void FirstNavigationButton_Click(object sender, RoutedEventArgs e) => OnFirstNavigationButton?.Invoke(sender, e);

        public event EventHandler OnSecondNavigationButton;

        private void SecondNavigationButton_Click(object sender, RoutedEventArgs e) => OnSecondNavigationButton?.Invoke(sender, e);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with no subscribers is a no-op, so the setters can run before any binding is
        /// attached.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets the system from the display info (NP and NT16, Example - "Nobel Biocare - NobelParallel Conical Connection - NP" or "(Commercial!) Nobel Biocare -  series8 - NoMultiInternal".
        /// Because system could also be Model, we have to do this here; in NN this is not needed, because there we have
        /// the detailed info including the system set
        /// </summary>
        public static string GetSystemFromImplantLibraryEntry(ImplantLibraryEntry entry)
        {
            // Returns everything after the first " - ". For "A - B - C", IndexOf gives 1, so the
            // substring starts at index 4 and the result is "B - C".
            return entry.DisplayInformation.Substring(entry.DisplayInformation.IndexOf(" - ", StringComparison.Ordinal) + 3);
        }
        
        /// <summary>
        /// Update the display infos with the infos from the currently selected implant
        /// </summary>
        public void UpdateLibraryInfos(ImplantConfig implantconfig, PartInfo partinfo = null)
        {
            // Without a config or selected entry the method returns early and leaves the
            // previously shown values unchanged.
            if(implantconfig == null || implantconfig.SelectedLibraryEntry == null)
            {
                return;
            }

            // The unsigned marker is the inverse of the config's IsSigned flag.
            PreviewControl.IsUnsignedLibrary = !implantconfig.IsSigned;
            ImplantLibraryEntry entry = implantconfig.SelectedLibraryEntry;

            InfoSystem = GetSystemFromImplantLibraryEntry(entry);

            // The translated unit text serves as a composite format string, with the value's
            // ToString as its only argument. Values that have none show the translated
            // not-available text instead.
            var unit = DentalConfig.ConfigBase.Translation["DentalProcessors.LibraryViewPopup.LengthAndPlatformDiameterUnitMM"];
            InfoImplantLength = implantconfig.SelectedImplantLengthOfficialForDisplay.HasValue
                ? string.Format(unit, implantconfig.SelectedImplantLengthOfficialForDisplay.ToString())
                : DentalConfig.ConfigBase.Translation["LibraryViewPopup.NotAvailable"];
            ;
            InfoPlatform = implantconfig.SelectedImplantPlatformDiameterOfficialForDisplay.HasValue
                ? string.Format(unit, implantconfig.SelectedImplantPlatformDiameterOfficialForDisplay.ToString())
                : DentalConfig.ConfigBase.Translation["LibraryViewPopup.NotAvailable"];
            ;
            InfoBody = implantconfig.SelectedImplantBodyDiameterOfficialForDisplay.HasValue
                ? string.Format(unit, implantconfig.SelectedImplantBodyDiameterOfficialForDisplay.ToString())
                : DentalConfig.ConfigBase.Translation["LibraryViewPopup.NotAvailable"];
            ;
            var referenceColor = implantconfig.SelectedReferenceColor;

            // The logo and name are replaced only when the supplier changes, so moving between
            // entries of one supplier raises no notifications for them. The image is set before
            // the name.
            if (InfoManufacturer != entry.Supplier)
            {
                InfoManufacturerImage = entry.SupplierIconSource;
                InfoManufacturer = entry.Supplier;
            }

            // An empty System.Drawing colour means no reference colour. The brush becomes null,
            // which also clears HasInfoReferenceColor. Otherwise the A, R, G and B channels are
            // copied one to one into a WPF colour.
            if (referenceColor != System.Drawing.Color.Empty)
            {
                InfoReferenceColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(referenceColor.A,
                    referenceColor.R, referenceColor.G, referenceColor.B));
            }
            else
            {
                InfoReferenceColor = null;
            }

            // Without part info, all four part fields are reset to empty strings so no values from
            // an earlier part remain on screen.
            if (partinfo != null)
            {
                InfoPartName = partinfo.PartName;
                InfoOrderNumber = partinfo.PartNumber;
                InfoManufacturerURL = partinfo.Url;
                InfoComment = partinfo.PartComment;
            }
            else
            {
                InfoPartName = "";
                InfoOrderNumber = "";
                InfoManufacturerURL = "";
                InfoComment = "";
            }

            
        }
    }
}
