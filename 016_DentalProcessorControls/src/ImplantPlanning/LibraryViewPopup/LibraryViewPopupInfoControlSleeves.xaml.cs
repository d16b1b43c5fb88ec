/*
 * Shows supplier and part details for a sleeve and, optionally, a surgical kit in the library view
 * popup. UpdateLibraryInfos is the entry point. It flags the preview as unsigned when a given
 * config fails its signature check, picks one or two supplier headers ordered by sleeveFirst, and
 * rebuilds PartInfos as sleeve and kit info objects with a Separator between them. The control
 * binds to itself, so every state change is announced through PropertyChanged. The template
 * selector maps SleeveInfo and KitInfo items to their XAML templates, and the link button opens
 * the URL of the item it belongs to.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;
using DentalData;
using DentalData.LibraryPartInfoNS;
using DentalData.SurgicalGuide;
using VisualTreeConfigurator = DentalConfig.VisualTreeConfigurator;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Interaction logic for LibraryViewPopupInfoControlSleeves.xaml
    /// </summary>
    public partial class LibraryViewPopupInfoControlSleeves : UserControl, ILibraryViewPopupInfoControl<ILibraryGeneralData>, INotifyPropertyChanged
    {
        private readonly Brush _backgroundColorBrush = new SolidColorBrush(Config.ColorParams.GetColorWPF("LibraryViewPopupBackground"));
        public Brush BackgroundColorBrush => _backgroundColorBrush;

        /// <summary>
        /// Rebuilt on every UpdateLibraryInfos call. It holds SleeveInfo, KitInfo and Separator
        /// objects, which is why its element type is object.
        /// </summary>
        private ObservableCollection<object> _partInfos = new ObservableCollection<object>();
        public ObservableCollection<object> PartInfos => _partInfos;

        private string _infoManufacturerURL;
        private string _infoManufacturer;

        public string InfoManufacturerURL
        {
            get => _infoManufacturerURL;
            set
            {
                _infoManufacturerURL = value;
                RaisePropertyChanged(nameof(InfoManufacturerURL));
            }
        }

        public string InfoManufacturer
        {
            get => _infoManufacturer;
            set
            {
                _infoManufacturer = value;
                RaisePropertyChanged(nameof(InfoManufacturer));
            }
        }

        /// <summary>
        /// Set only in UpdateLibraryInfos. SecondSupplier stays null when the kit has no supplier
        /// or the same supplier as the sleeve.
        /// </summary>
        public SupplierItem? FirstSupplier { get; private set; }
        public SupplierItem? SecondSupplier { get; private set; }

        /// <summary>
        /// Derived from SecondSupplier, so it has no change event of its own and must be raised by
        /// hand wherever SecondSupplier changes. A zero width hides the second supplier column.
        /// </summary>
        public GridLength SecondColumnWidth
        {
            get => SecondSupplier != null ?
                    new GridLength(1, GridUnitType.Star)
                    : new GridLength(0);
        }

        private bool IsSmallerImplantInfoBox => false;

        private bool _lockInvasivePartsMode;
        public bool LockInvasivePartsMode
        {
            get => _lockInvasivePartsMode;
            set
            {
                _lockInvasivePartsMode = value;
                RaisePropertyChanged(nameof(LockInvasivePartsMode));
            }
        }

        public LibraryViewPopupInfoControlSleeves()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, which is why the
            // setters raise PropertyChanged.
            this.DataContext = this;
            VisualTreeConfigurator.Walk(this);
        }

        public event EventHandler? OnFirstNavigationButton;

        public event EventHandler? OnSecondNavigationButton;

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Each link button's DataContext is the SleeveInfo or KitInfo of its row, so the URL
            // comes from that item. A null or empty URL does nothing.
            var url = ((sender as Button)?.DataContext as SurgicalInfo)?.ManufacturerUrl;
            if (!string.IsNullOrEmpty(url))
            {
                ProcessFactory.Start(url);
            }
        }

        private void FirstNavigationButton_Click(object sender, RoutedEventArgs e)
        {
            OnFirstNavigationButton?.Invoke(sender, e);
        }

        private void SecondNavigationButton_Click(object sender, RoutedEventArgs e)
        {
            OnSecondNavigationButton?.Invoke(sender, e);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void UpdateLibraryInfos(Sleeve? sleeveConfig, PartInfo? sleevePartInfo,
            Kit? kitConfig, PartInfo? kitPartInfo, DrillProtocol? drillProtocolConfig, bool sleeveFirst)
        {
            PartInfos.Clear();
            // A missing config counts as signed (?? true), so the flag is set only when a sleeve,
            // kit or drill protocol that is present fails its check.
            PreviewControl.IsUnsignedLibrary =
                !(sleeveConfig?.IsSignedAndOfIntegrity ?? true) || !(kitConfig?.IsSignedAndOfIntegrity ?? true) ||
                !(drillProtocolConfig?.IsSignedAndOfIntegrity ?? true);

            var fs = new SupplierItem {SupplierName = sleeveConfig?.Supplier, SupplierIcon = sleeveConfig?.SupplierIconSource};
            // A single supplier header is used when the kit has no supplier or shares the sleeve's
            // supplier.
            if (kitConfig?.Supplier == null || kitConfig.Supplier == sleeveConfig?.Supplier)
            {
                // Notifications are raised only when the shown names would change, or when a
                // second supplier must be removed.
                if (FirstSupplier?.SupplierName != fs?.SupplierName || SecondSupplier != null)
                {
                    FirstSupplier = fs;
                    SecondSupplier = null;
                    RaisePropertyChanged(nameof(FirstSupplier));
                    RaisePropertyChanged(nameof(SecondSupplier));
                    RaisePropertyChanged(nameof(SecondColumnWidth));
                }
            }
            else
            {
                var ss = new SupplierItem { SupplierName = kitConfig.Supplier, SupplierIcon = kitConfig.SupplierIconSource };
                // sleeveFirst decides which supplier takes the first column, and the same flag
                // orders PartInfos below.
                if (sleeveFirst)
                {
                    if (FirstSupplier?.SupplierName != fs?.SupplierName ||
                        SecondSupplier?.SupplierName != ss?.SupplierName)
                    {
                        FirstSupplier = fs;
                        SecondSupplier = ss;
                        RaisePropertyChanged(nameof(FirstSupplier));
                        RaisePropertyChanged(nameof(SecondSupplier));
                        RaisePropertyChanged(nameof(SecondColumnWidth));
                    }
                }
                else
                {
                    if (FirstSupplier?.SupplierName != ss?.SupplierName ||
                        SecondSupplier?.SupplierName != fs?.SupplierName)
                    {
                        FirstSupplier = ss;
                        SecondSupplier = fs;
                        RaisePropertyChanged(nameof(FirstSupplier));
                        RaisePropertyChanged(nameof(SecondSupplier));
                        RaisePropertyChanged(nameof(SecondColumnWidth));
                    }
                }
            }

            // Worked order: the sleeve is added to give [Sleeve]. With sleeveFirst, a kit is
            // inserted at 1 to give [Sleeve, Kit]. Otherwise it is inserted at 0 to give [Kit,
            // Sleeve].
            PartInfos.Add(new SleeveInfo(sleeveConfig, sleevePartInfo));
            // A generic kit adds no kit entry, although its supplier may still have been shown
            // above.
            if (kitConfig != null && !kitConfig.IsGenericKit)
            {
                PartInfos.Insert(sleeveFirst ? 1 : 0, new KitInfo(kitConfig, kitPartInfo));
            }

            // With two entries, the separator goes between them, e.g. [Sleeve, Separator, Kit]. A
            // lone sleeve gets none.
            if (PartInfos.Count > 1)
            {
                PartInfos.Insert(1, new Separator());
            }
        }
    }

    /// <summary>
    /// Base for the rows in PartInfos. ManufacturerUrl is null unless a subclass supplies one.
    /// </summary>
    public abstract class SurgicalInfo
    {
        public virtual string ManufacturerUrl => null;

        protected string GetDisplayInformationWithoutManufacturer(string s)
        {
            if (!s.Contains(" - "))
            {
                return s;
            }
            else
            {
                // Returns the text after the first " - ", e.g. "A - B - C" gives "B - C". Text
                // without the marker is returned unchanged.
                return s.Substring(s.IndexOf(" - ", StringComparison.Ordinal) + 3);
            }
        }
    }

    public class SleeveInfo : SurgicalInfo
    {
        public Sleeve S { get; }

        public PartInfo P { get; }

        /// <summary>
        /// Captured from the sleeve once in the constructor, whereas KitInfo reads its kit's link
        /// on each access.
        /// </summary>
        public override string ManufacturerUrl { get; }

        public string Name => GetDisplayInformationWithoutManufacturer(S.SleeveName);

        public SleeveInfo(Sleeve s, PartInfo p)
        {
            this.S = s;
            this.P = p;
            ManufacturerUrl = s.SupplierLink;
        }
    }

    public class KitInfo : SurgicalInfo
    {
        public Kit K { get; }

        public PartInfo P { get; }

        public override string ManufacturerUrl => K.SupplierLink;

        public string Name => GetDisplayInformationWithoutManufacturer(K.KeywordAndDisplayInformation?.DisplayInformation);

        public KitInfo(Kit k, PartInfo p)
        {
            this.K = k;
            this.P = p;
        }
    }

    public class LibraryViewPopupInfoControlTemplateSelector : DataTemplateSelector
    {
        public DataTemplate KitInfoTemplate { get; set; }
        public DataTemplate SleeveInfoTemplate { get; set; }
        /// <summary>
        /// Any other item, such as the Separator in PartInfos, gets null from this selector.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is KitInfo)
            {
                return KitInfoTemplate;
            }
            if (item is SleeveInfo)
            {
                return SleeveInfoTemplate;
            }
            return null;
        }
    }
}
