/*
 * Holds one tooth's implant-planning selections (implant, prosthetic, superstructure, sleeve, kit
 * and drill protocol) and turns them into display text, colors and up to four supplier logos for
 * WPF binding. Each selection goes through a setter that raises PropertyChanged for itself and for
 * every derived property that reads it, so bound views refresh without further calls. The implant,
 * sleeve and kit setters rebuild the supplier list through UpdateSupplierData only when the
 * supplier differs from the previous value, while the prosthetic setter rebuilds it every time.
 * SleeveWasSelectedBeforeKit decides both the order of the sleeve and kit suppliers and which of
 * the two leads the two info lines. An entry starts empty, starts from given configs, or copies
 * another entry through SetFromOtherToothEntry.
 */
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalProcessors.ViewModels.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalData.SurgicalGuide;

namespace DentalProcessorControls.ImplantPlanning
{
    public class ImplantPositioningProcessorControlToothEntry : INotifyPropertyChanged
    {
        public Tooth Tooth { get; }

        public string ToothButtonTitle
        {
            // The translated text is a format pattern, and the tooth's display number fills its
            // first placeholder.
            get => string.Format(ConfigBase.Translation["ImplantPositioningProcessor.ToothButtonTitle"],
                Tooth.ToothNumberForDisplay);
        }

        public Brush BackgroundBrush => _backgroundColorBrush;


        public string Typename => ImplantTypeConfig?.DisplayInformation ?? "";

        public string Subtypename => ImplantSubtypeConfig?.DisplayInformation ?? "";

        /// <summary>
        /// Empty unless the subtype has text; a type "T" with subtype "S" gives "T, S", and a type
        /// without a subtype gives an empty string.
        /// </summary>
        public string TypeAndSubtypeName => Subtypename.Length > 0 ? $"{Typename}, {Subtypename}" : "";

        public DentalData.ImplantLibraryEntry ImplantLibraryEntry => ImplantConfig?.SelectedLibraryEntry;

        private ImplantConfig _implantConfig;

        public ImplantConfig ImplantConfig
        {
            get => _implantConfig;
            set
            {
                // The comparison is worked out before the field is overwritten, because it needs
                // both the old and the new supplier; null to null counts as unchanged, so clearing
                // an empty entry does not rebuild the list.
                bool updateSupplierInfo = _implantConfig?.SelectedLibraryEntry.Supplier != value?.SelectedLibraryEntry.Supplier;

                _implantConfig = value;

                if (updateSupplierInfo)
                    UpdateSupplierData();

                // All of these getters read the implant config, so each is raised here or bound
                // views would keep showing values from the old selection.
                RaisePropertyChanged(nameof(ImplantConfig));
                RaisePropertyChanged(nameof(ImplantTypeConfig));
                RaisePropertyChanged(nameof(ImplantSubtypeConfig));
                RaisePropertyChanged(nameof(DisplayInformationImplant));
                RaisePropertyChanged(nameof(TypeAndSubtypeName));
                RaisePropertyChanged(nameof(ImplantLibraryEntry));
                RaisePropertyChanged(nameof(DisplayInformationProsthetic));
                RaisePropertyChanged(nameof(LibraryColorBrush));

                // Raised by the implant, sleeve, kit and drill protocol setters, because the flag
                // reads all four.
                RaisePropertyChanged(nameof(AllConfigsSelectedDrillProtocolMissing));
            }
        }

        public DentalData.ImplantTypeConfig ImplantTypeConfig => ImplantConfig?.SelectedType;

        public DentalData.ImplantSubtypeConfig ImplantSubtypeConfig => _implantConfig?.SelectedSubtype;

        /// <summary>
        /// Picks the most specific reference color: the subtype wins over the type, and the type
        /// wins over the library entry.
        /// </summary>
        public SolidColorBrush LibraryColorBrush
        {
            get
            {
                System.Drawing.Color? color = null;
                if (ImplantSubtypeConfig?.ReferenceColor != null)
                    color = ImplantSubtypeConfig.ReferenceColor.Value;
                else if (ImplantTypeConfig?.ReferenceColor != null)
                    color = ImplantTypeConfig.ReferenceColor.Value;
                else if (ImplantLibraryEntry?.ReferenceColor != null)
                    color = ImplantLibraryEntry.ReferenceColor.Value;

                if (color != null)
                    return new SolidColorBrush(color.Value.ToWPFColor());

                // Null when none of the three levels has a color; otherwise every read builds a
                // new brush.
                return null;
            }
        }

        private Sleeve _sleeveConfig;

        public Sleeve SleeveConfig
        {
            get => _sleeveConfig;
            private set
            {
                // The same supplier-change check as for the implant, so the supplier list is
                // rebuilt only when the sleeve's supplier changes.
                bool updateSupplierInfo = _sleeveConfig?.Supplier != value?.Supplier;

                _sleeveConfig = value;

                if (updateSupplierInfo)
                    UpdateSupplierData();

                RaisePropertyChanged(nameof(SleeveConfig));
                RaisePropertyChanged(nameof(SleeveAndKitInfoLine1));
                RaisePropertyChanged(nameof(SleeveAndKitInfoLine2));

                RaisePropertyChanged(nameof(AllConfigsSelectedDrillProtocolMissing));
            }
        }

        private ImplantConfig _prostheticConfig;

        public ImplantConfig ProstheticConfig
        {
            get => _prostheticConfig;
            set
            {
                _prostheticConfig = value;

                // No supplier comparison here, so every assignment rebuilds the list, including
                // the one made while an entry is being built.
                UpdateSupplierData();

                RaisePropertyChanged(nameof(ProstheticConfig));
                RaisePropertyChanged(nameof(DisplayInformationProsthetic));
            }
        }

        private ImplantConfig _superStructureConfig;

        public ImplantConfig SuperStructureConfig
        {
            get => _superStructureConfig;
            set
            {
                _superStructureConfig = value;

                RaisePropertyChanged(nameof(SuperStructureConfig));
                RaisePropertyChanged(nameof(DisplayInformationProsthetic));
            }
        }

        private Kit _kitConfig;
        public Kit KitConfig
        {
            get => _kitConfig;
            private set
            {
                // A kit whose supplier is unchanged leaves the list alone; a generic kit's
                // supplier is kept out of it by UpdateSupplierData anyway.
                bool updateSupplierInfo = _kitConfig?.Supplier != value?.Supplier;

                _kitConfig = value;

                if (updateSupplierInfo)
                    UpdateSupplierData();

                RaisePropertyChanged(nameof(KitConfig));
                RaisePropertyChanged(nameof(SleeveAndKitInfoLine1));
                RaisePropertyChanged(nameof(SleeveAndKitInfoLine2));

                RaisePropertyChanged(nameof(AllConfigsSelectedDrillProtocolMissing));
            }
        }

        private DrillProtocol _drillProtocolConfig;

        public DrillProtocol DrillProtocolConfig
        {
            get => _drillProtocolConfig;
            private set
            {
                _drillProtocolConfig = value;
                RaisePropertyChanged(nameof(DrillProtocolConfig));

                RaisePropertyChanged(nameof(AllConfigsSelectedDrillProtocolMissing));
            }
        }

        public string DisplayInformationImplant
        {
            get
            {
                // An empty or null result from the popup helper means no implant system is known,
                // and the translated prompt to choose an implant is shown instead.
                string lineWithManufacturer = LibraryViewPopup.LibraryViewPopupNew.GetSystemFromImplantLibraryEntry(ImplantLibraryEntry);

                if (!string.IsNullOrEmpty(lineWithManufacturer))
                    return lineWithManufacturer;

                return ConfigBase.Translation["ImplantPositioningProcessor.SelectImplant"];
            }
        }

        public string DisplayInformationProsthetic
        {
            get
            {
                // Three cases: no prosthetic gives the translated prompt; a prosthetic alone gives
                // its library entry on line one and "type, subtype" on line two, or an empty
                // second line when there is no subtype; with a superstructure, the second line
                // pairs the most specific names of both configs.
                if (ProstheticConfig == null)
                    return ConfigBase.Translation["ImplantPositioningProcessor.SelectProsthetic"];
                if (SuperStructureConfig == null)
                {
                    if (ProstheticConfig.SelectedSubtype != null)
                        return $"{ProstheticConfig.SelectedLibraryEntry.DisplayInformation}\n{ProstheticConfig.SelectedType.DisplayInformation}, {ProstheticConfig.SelectedSubtype.DisplayInformation}";
                    else
                        return $"{ProstheticConfig.SelectedLibraryEntry.DisplayInformation}\n";
                }
                else
                    return $"{ProstheticConfig.SelectedLibraryEntry.DisplayInformation}\n{ProstheticConfig.SelectedSubTypeOrTypeOrLibraryEntry.DisplayInformation}, {SuperStructureConfig.SelectedSubTypeOrTypeOrLibraryEntry.DisplayInformation}";
            }
        }

        public string SleeveAndKitInfoLine2
        {
            get
            {
                string result;
                // Sleeve-first order: the third keyword entry of the sleeve is followed by the kit
                // name, for example "P with: K".
                if (SleeveWasSelectedBeforeKit)
                {
                    string sleeveAvailablePositionsName = SleeveConfig?.KeywordAndDisplayInformations?[2]?.ToString();
                    // Without a third keyword entry the line stays empty, even when a kit is set.
                    if (sleeveAvailablePositionsName == null)
                        return string.Empty;
                    string kitName = KitConfig?.KeywordAndDisplayInformation?.DisplayInformation ?? "";
                    result = sleeveAvailablePositionsName + " with: " + kitName;
                }
                else
                {
                    // Kit-first order: line two describes the sleeve through its first three
                    // keyword entries, since line one already shows the kit.
                    string kitIntendedForSleevesName = SleeveConfig?.KeywordAndDisplayInformations?[0]?.ToString() ?? string.Empty;
                    string kitDiameter = SleeveConfig?.KeywordAndDisplayInformations?[1]?.ToString() ?? string.Empty;
                    string kitAvailablePositionsName = SleeveConfig?.KeywordAndDisplayInformations?[2]?.ToString() ?? string.Empty;

                    // The greedy pattern keeps only the text after the last " - " and skips any
                    // non-word characters that follow it, so "A - B - (C" becomes "C"; a name
                    // without " - " stays unchanged.
                    kitIntendedForSleevesName = System.Text.RegularExpressions.Regex.Replace(kitIntendedForSleevesName, @"^.* - [^\w]*(.+)$", "$1", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                    // An empty cleaned sleeve name blanks the whole line, whatever the diameter
                    // and positions hold.
                    result = string.IsNullOrEmpty(kitIntendedForSleevesName) ? string.Empty : "With: " + kitIntendedForSleevesName + " " + kitDiameter + " " + kitAvailablePositionsName;
                }
                return result;
            }
        }

        public string SleeveAndKitInfoLine1
        {
            get
            {
                string result;
                // Line one shows whichever of sleeve and kit was chosen first: the cleaned sleeve
                // name plus its diameter, or the kit's display name.
                if (SleeveWasSelectedBeforeKit)
                {
                    string kitIntendedForSleevesName = SleeveConfig?.KeywordAndDisplayInformations?[0]?.ToString() ?? string.Empty;
                    string kitDiameter = SleeveConfig?.KeywordAndDisplayInformations?[1]?.ToString() ?? string.Empty;

                    kitIntendedForSleevesName = System.Text.RegularExpressions.Regex.Replace(kitIntendedForSleevesName, @"^.* - [^\w]*(.+)$", "$1", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                    result = string.IsNullOrEmpty(kitIntendedForSleevesName) ? string.Empty : kitIntendedForSleevesName + " " + kitDiameter;
                }
                else
                    result = KitConfig?.KeywordAndDisplayInformation?.DisplayInformation ?? string.Empty;

                // An empty result falls back to the translated prompt to choose a sleeve, so line
                // one is never blank.
                if (!string.IsNullOrEmpty(result))
                    return result;

                return ConfigBase.Translation["ImplantPositioningProcessor.SelectSleeve"];
            }
        }

        /// <summary>
        /// The manufacturer area is shown as soon as there is at least one supplier, and its
        /// inverse placeholder is shown only while the list is empty.
        /// </summary>
        public Visibility ShowManufacturers => FirstSupplier != null ? Visibility.Visible : Visibility.Collapsed;

        public Visibility InverseShowManufacturers => FirstSupplier != null ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Each extra column takes an equal star share only when its supplier exists; with two
        /// suppliers, the third and fourth columns collapse to zero width.
        /// </summary>
        public GridLength SecondColumnWidth => SecondSupplier != null ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        public GridLength ThirdColumnWidth => ThirdSupplier != null ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        public GridLength FourthColumnWidth => FourthSupplier != null ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        /// <summary>
        /// Rebuilt from scratch by UpdateSupplierData, holds each supplier name at most once, and
        /// only its first four items can be shown.
        /// </summary>
        private readonly List<SupplierItem> suppliers = new List<SupplierItem>();

        public SupplierItem FirstSupplier => suppliers.ElementAtOrDefault(0);

        public SupplierItem SecondSupplier => suppliers.ElementAtOrDefault(1);

        public SupplierItem ThirdSupplier => suppliers.ElementAtOrDefault(2);

        public SupplierItem FourthSupplier => suppliers.ElementAtOrDefault(3);

        /// <summary>
        /// Changing this flag alone does not call UpdateSupplierData, so the supplier order follows
        /// the value it had at the last rebuild.
        /// </summary>
        public bool SleeveWasSelectedBeforeKit
        {
            get => _sleeveWasSelectedBeforeKit;
            private set
            {
                _sleeveWasSelectedBeforeKit = value;
                RaisePropertyChanged(nameof(SleeveWasSelectedBeforeKit));
            }
        }

        /// <summary>
        /// True only when implant, sleeve and kit are all set, no drill protocol is chosen, and the
        /// sleeve says it has one; a null HasDrillProtocol counts as false.
        /// </summary>
        public bool AllConfigsSelectedDrillProtocolMissing => ImplantConfig != null && SleeveConfig != null && KitConfig != null && DrillProtocolConfig == null && (SleeveConfig.HasDrillProtocol ?? false);

        private bool _sleeveWasSelectedBeforeKit;

        /// <summary>
        /// The assignments use the public and private setters, so change events and supplier
        /// rebuilds run just as they would after a later edit.
        /// </summary>
        public ImplantPositioningProcessorControlToothEntry(Tooth t, ImplantConfig cfg, ImplantConfig prostheticConfig, ImplantConfig superStructureConfig, Sleeve sleeveConfig, Kit kitConfig,
            DrillProtocol drillProtocolConfig, bool sleeveWasSelectedBeforeKit)
        {
            Tooth = t;
            ImplantConfig = cfg;
            ProstheticConfig = prostheticConfig;
            SuperStructureConfig = superStructureConfig;
            SleeveConfig = sleeveConfig;
            KitConfig = kitConfig;
            DrillProtocolConfig = drillProtocolConfig;
            SleeveWasSelectedBeforeKit = sleeveWasSelectedBeforeKit;
        }

        /// <summary>
        /// Builds an empty entry for the tooth, with the sleeve-first order in place.
        /// </summary>
        public ImplantPositioningProcessorControlToothEntry(Tooth t)
        {
            Tooth = t;
            ClearToothEntry();
        }

        /// <summary>
        /// Resets every selection through its setter so bound views update, and restores the
        /// sleeve-first order.
        /// </summary>
        public void ClearToothEntry()
        {
            ImplantConfig = null;
            SleeveConfig = null;
            KitConfig = null;
            ProstheticConfig = null;
            SuperStructureConfig = null;
            DrillProtocolConfig = null;
            SleeveWasSelectedBeforeKit = true;
        }

        public void SetFromOtherToothEntry(ImplantPositioningProcessorControlToothEntry te)
        {
            // A null source entry leaves this entry unchanged.
            if (te == null)
                return;

            ImplantConfig = te.ImplantConfig;
            ProstheticConfig = te.ProstheticConfig;
            SuperStructureConfig = te.SuperStructureConfig;

            // The surgical part goes through SetSurgicalConfigs, so this entry's sleeve, kit and
            // drill protocol are set in the same order as by a direct call.
            SetSurgicalConfigs(te.KitConfig, te.SleeveConfig, te.DrillProtocolConfig, te.SleeveWasSelectedBeforeKit);
        }

        public void SetSurgicalConfigs(Kit kit, Sleeve sleeve, DrillProtocol drillProtocolConfig, bool sleeveWasSelectedBeforeKit)
        {
            // The sleeve is set before the kit; each setter can rebuild the supplier list on its
            // own, and the order flag is set last.
            SleeveConfig = sleeve;
            KitConfig = kit;
            DrillProtocolConfig = drillProtocolConfig;
            SleeveWasSelectedBeforeKit = sleeveWasSelectedBeforeKit;
        }

        /// <summary>
        /// Builds the supplier logo list in display order: implant first, then sleeve and kit in
        /// the order given by SleeveWasSelectedBeforeKit, then prosthetic, skipping any name
        /// already present.
        /// </summary>
        public void UpdateSupplierData()
        {
            suppliers.Clear();

            // For example, an implant from A, a sleeve from B and a kit from B give [A, B], so
            // only the first two columns get width.
            if (ImplantLibraryEntry != null)
            {
                var li = new SupplierItem();
                li.SupplierName = ImplantLibraryEntry.Supplier;
                li.SupplierIcon = ImplantLibraryEntry.SupplierIconSource;

                suppliers.Add(li);
            }

            if (SleeveWasSelectedBeforeKit)
            {
                if (SleeveConfig != null)
                {
                    if (suppliers.All(e => e.SupplierName != SleeveConfig?.Supplier))
                    {
                        var li = new SupplierItem();
                        li.SupplierName = SleeveConfig.Supplier;
                        li.SupplierIcon = SleeveConfig.SupplierIconSource;

                        suppliers.Add(li);
                    }
                }

                // Generic kits add no supplier, so a generic kit's maker never gets a logo.
                if (KitConfig != null && !KitConfig.IsGenericKit)
                {
                    if (suppliers.All(e => e.SupplierName != KitConfig?.Supplier))
                    {
                        var li = new SupplierItem();
                        li.SupplierName = KitConfig.Supplier;
                        li.SupplierIcon = KitConfig.SupplierIconSource;

                        suppliers.Add(li);
                    }
                }
            }
            else
            {
                if (KitConfig != null && !KitConfig.IsGenericKit)
                {
                    if (suppliers.All(e => e.SupplierName != KitConfig?.Supplier))
                    {
                        var li = new SupplierItem();
                        li.SupplierName = KitConfig.Supplier;
                        li.SupplierIcon = KitConfig.SupplierIconSource;

                        suppliers.Add(li);
                    }
                }

                if (SleeveConfig != null)
                {
                    if (suppliers.All(e => e.SupplierName != SleeveConfig?.Supplier))
                    {
                        var li = new SupplierItem();
                        li.SupplierName = SleeveConfig.Supplier;
                        li.SupplierIcon = SleeveConfig.SupplierIconSource;

                        suppliers.Add(li);
                    }
                }
            }

            // Goes through the prosthetic's library entry, and it is added last, so it appears
            // only if its supplier name is new.
            if (ProstheticConfig is not null)
            {
                string prostheticSupplierName = ProstheticConfig.SelectedLibraryEntry.Supplier;
                if (!suppliers.Any(s => s.SupplierName == prostheticSupplierName))
                {
                    var li = new SupplierItem()
                    {
                        SupplierName = prostheticSupplierName,
                        SupplierIcon = ProstheticConfig.SelectedLibraryEntry.SupplierIconSource
                    };
                    suppliers.Add(li);
                }
            }

            // The list is changed in place, so each indexed supplier and every visibility or width
            // that reads it has to be raised by hand.
            RaisePropertyChanged(nameof(FirstSupplier));
            RaisePropertyChanged(nameof(SecondSupplier));
            RaisePropertyChanged(nameof(ThirdSupplier));
            RaisePropertyChanged(nameof(FourthSupplier));

            RaisePropertyChanged(nameof(ShowManufacturers));
            RaisePropertyChanged(nameof(InverseShowManufacturers));

            RaisePropertyChanged(nameof(SecondColumnWidth));
            RaisePropertyChanged(nameof(ThirdColumnWidth));
            RaisePropertyChanged(nameof(FourthColumnWidth));
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no listeners attached, nothing is raised.
        /// </summary>
        private void RaisePropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        #endregion

        /// <summary>
        /// Static, so every entry shares one brush built once from the configured popup background
        /// color.
        /// </summary>
        private static readonly Brush _backgroundColorBrush = new SolidColorBrush(Config.ColorParams.GetColorWPF("LibraryViewPopupBackground"));
    }

    /// <summary>
    /// One logo slot for the manufacturer area: the supplier name plus its icon image.
    /// </summary>
    public class SupplierItem
    {
        public string SupplierName { get; set; }

        public BitmapSource SupplierIcon { get; set; }
    }
}
