/*
 * Shows details of a prosthetic library entry, with the control as its own binding source.
 * UpdateLibraryInfos wraps the config and part info in a new ProstheticInfo exposed as P. It keeps
 * a SupplierItem for the current supplier and then raises change notifications for both, since
 * neither property raises them on its own. Navigation clicks are passed on as events, and the link
 * button opens the supplier link of the selected library entry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.ViewModels;
using DentalData;
using DentalData.LibraryPartInfoNS;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Interaction logic for LibraryViewPopupInfoControlProsthetics.xaml
    /// </summary>
    public partial class LibraryViewPopupInfoControlProsthetics : UserControl, ILibraryViewPopupInfoControl<ImplantConfig>, INotifyPropertyChanged
    {
        private readonly Brush _backgroundColorBrush =
            new SolidColorBrush(Config.ColorParams.GetColorWPF("LibraryViewPopupBackground"));

        public Brush BackgroundColorBrush
        {
            get { return _backgroundColorBrush; }
        }

        /// <summary>
        /// The setter raises no notification; UpdateLibraryInfos raises "P" by hand after assigning
        /// it.
        /// </summary>
        public ProstheticInfo P { get; set; }

        public SupplierItem Supplier { get; private set; }

        public LibraryViewPopupInfoControlProsthetics()
        {
            this.InitializeComponent();
            this.DataContext = this;
            VisualTreeConfigurator.Walk(this);//don´t call before base.DataContext = this,
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The link is taken from the selected library entry's SupplierLink, not from the part
            // info. Nothing opens while P or its config is null.
            var linkString = P?.Ic?.SelectedLibraryEntry.SupplierLink;
            if (!string.IsNullOrEmpty(linkString))
            {
                ProcessFactory.Start(linkString);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler OnFirstNavigationButton;

        private void FirstNavigationButton_Click(object sender, RoutedEventArgs e) => OnFirstNavigationButton?.Invoke(sender, e);

        public event EventHandler OnSecondNavigationButton;

        private void SecondNavigationButton_Click(object sender, RoutedEventArgs e) => OnSecondNavigationButton?.Invoke(sender, e);


        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Update the display infos with the infos from the currently selected implant
        /// </summary>
        public void UpdateLibraryInfos(ImplantConfig prostheticConfig, PartInfo partInfo = null,
            ImplantConfig popupSuperStructureConfig = null)
        {
            if (prostheticConfig?.SelectedLibraryEntry == null)
            {
                return;
            }

            // The preview is marked unsigned if the prosthetic config is unsigned, or if a
            // superstructure config is given and is unsigned.
            PreviewControl.IsUnsignedLibrary = !prostheticConfig.IsSigned ||
                                               (popupSuperStructureConfig != null && !popupSuperStructureConfig.IsSigned);

            // A new SupplierItem is built only when the supplier name differs from the current
            // one. On the first call Supplier is null, so the comparison is against null.
            if (prostheticConfig.SelectedLibraryEntry.Supplier != Supplier?.SupplierName)
            {
                Supplier = new SupplierItem()
                {
                    SupplierIcon = prostheticConfig.SelectedLibraryEntry.SupplierIconSource,
                    SupplierName = prostheticConfig.SelectedLibraryEntry.Supplier
                };
            }

            // A fresh wrapper is created on every update, and the two notifications follow so that
            // bindings on P and Supplier re-read their values.
            P = new ProstheticInfo(prostheticConfig, partInfo);
            RaisePropertyChanged("P");
            RaisePropertyChanged("Supplier");
        }

    }

    /// <summary>
    /// Wraps a config and its part info for binding. Name and Supplier are computed from the config
    /// each time they are read.
    /// </summary>
    public class ProstheticInfo
    {
        public ImplantConfig Ic { get; }

        public PartInfo P { get; }

        /// <summary>
        /// Name of the selected library entry - from Displayinformation, but without manufacturer prefix
        /// </summary>
        public string Name
        {
            get
            {
                string GetDisplayInformationWithoutManufacturer(string s)
                {
                    // A name without the separator is returned unchanged. "A - B - C" becomes "B -
                    // C", since only the first " - " is cut.
                    if (!s.Contains(" - "))
                    {
                        return s;
                    }

                    return s.Substring(s.IndexOf(" - ", StringComparison.Ordinal) + 3);
                }

                return GetDisplayInformationWithoutManufacturer(Ic.SelectedLibraryEntry.DisplayInformation);
            }
        }

        public string Supplier
        {
            get { return Ic?.SelectedLibraryEntry.Supplier; }
        }

        public ProstheticInfo(ImplantConfig ic, PartInfo p)
        {
            Ic = ic;
            P = p;
        }
    }
}
