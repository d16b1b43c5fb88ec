/*
 * Holds the tooth-entry view model of the implant positioning control and its library download
 * button handler. ToothEntry carries a tooth's popup state, implant type and subtype names,
 * library configs and part info, and turns a reference colour into a brush, raising
 * PropertyChanged for bound properties so the view refreshes. The button handler awaits the
 * library download manager or website while a helper control stands in for one of the control's
 * elements, holding a processor settings backup for the whole call.
 */
using DentalCADWPF.Views;
using DentalData;
using DentalProcessors;
using DentalProcessors.Processors;
using DentalProcessors.Processors.Custom;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ImplantPositioningProcessorControl.xaml
    /// </summary>
    public partial class ImplantPositioningProcessorControl : DentalHelperLib.ImplantPlanningProcessorControlBase
    {
        public partial class ToothEntry : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Popup open flag and side are bindable state; their setters notify even when the
            /// value is unchanged.
            /// </summary>
            public bool IsPopupOpen
            {
                get { return _isPopupOpen; }
                set { _isPopupOpen = value; RaisePropertyChanged("IsPopupOpen"); }
            }

            public bool IsPopupLeft
            {
                get { return _isPopupLeft; }
                set { _isPopupLeft = value; RaisePropertyChanged("IsPopupLeft"); }
            }

            /// <summary>
            /// Setting the type name raises no notification; the constructor sets it before
            /// Subtypename, whose setter refreshes the combined text.
            /// </summary>
            public string Typename
            {
                get { return _typename; }
                set { _typename = value; }
            }

            public string Subtypename
            {
                get { return _subtypename; }
                // Notifies TypeAndSubtypeName rather than Subtypename, since the combined text
                // depends on it.
                set { _subtypename = value; RaisePropertyChanged("TypeAndSubtypeName"); }
            }

            public string TypeAndSubtypeName
            {
                // Type "A" with subtype "B" gives "A, B"; an empty subtype gives an empty string
                // even when a type name is set.
                get { if (Subtypename.Length > 0) return "" + Typename + ", " + Subtypename; else return ""; }
            }

            public SolidColorBrush LibraryColorBrush
            {
                get { return _libraryColorBrush; }
                set { _libraryColorBrush = value; RaisePropertyChanged("LibraryColorBrush"); }
            }

            public DentalData.ImplantLibraryEntry ImplantLibraryEntry { get; set; }
            public ImplantConfig ImplantConfig { get; set; }
            public ImplantTypeConfig ImplantTypeConfig { get; set; }
            public ImplantSubtypeConfig ImplantSubtypeConfig { get; set; }
            public LibraryPartInfoNS.PartInfo PartInfo { get; set; }

            /// <summary>
            /// Write-only: converts a System.Drawing colour to a WPF brush through ColorUtil, or
            /// clears the brush for null; either way LibraryColorBrush's setter raises its change
            /// notification.
            /// </summary>
            public System.Drawing.Color? LibraryColor
            {
                set
                {
                    if (value != null)
                    {
                        LibraryColorBrush = new SolidColorBrush(DentalConfig.Utils.ColorUtil.ToWPFColor(value.Value));
                    }
                    else
                    {
                        LibraryColorBrush = null;
                    }
                }
            }

            public ToothEntry(Tooth t, LibraryViewPopupEntryItem p, string tn, string sn, DentalData.ImplantLibraryEntry implantlibraryentry, ImplantTypeConfig typeconfig, ImplantSubtypeConfig subtypeconfig, LibraryPartInfoNS.PartInfo pi)
            {
                Tooth = t;
                Popupentry = p;
                Typename = tn;
                Subtypename = sn;

                // Works on the arguments directly, so running before the config properties are
                // assigned is fine.
                SetLibraryColor(implantlibraryentry, typeconfig);

                ImplantLibraryEntry = implantlibraryentry;
                ImplantTypeConfig = typeconfig;
                ImplantSubtypeConfig = subtypeconfig;

                PartInfo = pi;
            }

            public void SetLibraryColor(DentalData.ImplantLibraryEntry implantlibraryentry, ImplantTypeConfig typeconfig)
            {
                // Precedence: the type config's reference colour, then the library entry's, then
                // no brush.
                if (typeconfig != null && typeconfig.ReferenceColor != null)
                {
                    LibraryColor = typeconfig.ReferenceColor;
                }
                else if (implantlibraryentry != null && implantlibraryentry.ReferenceColor != null)
                {
                    LibraryColor = implantlibraryentry.ReferenceColor;
                }
                else
                {
                    LibraryColor = null;
                }
            }

            /// <summary>
            /// Handlers are stored in the brd delegate, which RaisePropertyChanged invokes only
            /// when at least one is attached.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { brd += value; }
                remove { brd -= value; }
            }

            private void RaisePropertyChanged(string propertyname)
            {
                if (brd != null)
                {
                    brd(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
                }
            }
        }

        private enum ImplantPositioningProcessorState
        {
            Locked,
            SetNewImplant,
            PositionImplant
        }

        /// <summary>
        /// async void, so the click returns at the first await; the backup's using block spans the
        /// whole awaited call and is disposed when it ends or is cancelled.
        /// </summary>
        private async void ButtonCaptureDoctorInformationOnClick(object sender, RoutedEventArgs e)
        {
            using (var backup = new DentalHelperLib.IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
            {
                try
                {
                    // With a helper present, the download button stands in during the call when an
                    // implant library is available; otherwise the combo box grid does.
                    if (AsyncAwaitHelper != null)
                    {
                        if(IsImplantLibraryAvailable)
                        {
                            AsyncAwaitHelper.AsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = btnDownloadMore;
                        }
                        else
                        {
                            AsyncAwaitHelper.AsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = ComboBoxGrid;
                        }
                    }

                    // The main window is passed as DentalCADWindow, or as null when it is another
                    // type; a download status message is requested.
                    await DentalProcessorControls.Utility.LibraryFavoritesControl.ShowDownloadManagerOrWebsite(Window.GetWindow(this), LibraryDownloadURL, descriptor: "ImplantLibraryForImplantPlanning", parentwindow: Application.Current.MainWindow as DentalCADWindow, asyncAwaitHelper: AsyncAwaitHelper, showmessageforlibrarydownloadstatus: true, callbackobject: null);
                }
                catch (DentalBaseDotNet.UserBreakException)
                {
                    // A user break ends the handler without an error; leaving the using block
                    // still disposes the backup.
                    return;
                }
            }
        }
    }
}
