/*
 * Wraps implant-planning objects for display in an alignment control, each turning its wrapped
 * object into translated or derived display text. TargetTypes, ImplantForAlignment,
 * ReferenceObjectForTopAlignment and ToothPartForAlignment are filled through public fields or a
 * constructor and compute their strings on every read. The anchor pin entry is a bindable view
 * model: its setters raise PropertyChanged for every computed property that depends on the changed
 * value, because those read-only properties cannot announce their own changes.
 */
using DentalConfig;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.ImplantPlanning.LibraryViewPopup;
using DentalData;
using DentalData.ImplantPlanning;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// Pairs an alignment type with an enabled flag; Name looks up the translation keyed by the
    /// enum value's ToString, and ToString returns Name so list controls show the translated text.
    /// </summary>
    public class TargetTypes
    {
        public ImplantAlignmentType iat;

        public string Name
        {
            get
            {
                return ConfigBase.Translation[iat.ToString()];
            }
        }

        bool _IsEnabled = true;
        public TargetTypes(ImplantAlignmentType iat, bool isEnabled)
        {
            this.iat = iat;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Raises no change notification, so bindings do not see changes made after construction.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ImplantForAlignment
    {
        public PlanningImplant implant;

        public string ToothNumberForDisplay
        {
            get
            {
                return implant.ToothNumberForDisplay;
            }
        }

        /// <summary>
        /// True only when an implant is set, it has at least one tooth, and that first tooth's
        /// planning config has a matrix-to-secondary connection selected; every other case yields
        /// false.
        /// </summary>
        public bool IsAngulatedImplant
        {
            get
            {
                if(implant != null)
                {
                    if(implant.Teeth.Count > 0)
                    {
                        return implant.Teeth[0].ImplantConfigs.ImplantForImplantPlanningConfig.SelectedMatrixToSecondaryConnection.HasValue;
                    }
                }
                return false;
            }
        }

        public bool hasAngulatedProsthetic
        {
            get
            {
                // Short-circuiting keeps the helper from receiving a null implant; both a
                // differing insertion direction and an abutment or sleeve part are required.
                return ((implant != null) && ImplantPlanningHelper.ImplantInsertionDirectionDiffersFromTopPartProstheticAxis(implant) && ((implant.Tooth[ToothPartType.ImplantAbutmentToothPart] != null) || (implant.Tooth[ToothPartType.ImplantSleeveToothPart] != null)));
            }
        }
    }

    public class ReferenceObjectForTopAlignment
    {
        public ImplantPlanningView ipv;
        public PlanningImplant pimp;
        public ImplantPlanningGeneralReferencePlane plane;

        /// <summary>
        /// Chooses the source in a fixed order: a set plane wins, then a missing view means the
        /// implant is named, and only otherwise the secondary view text is built.
        /// </summary>
        public string Name
        {
            get
            {
                if(plane != null)
                {
                    return plane.ReferencePlaneName;
                }
                if(ipv == null)
                {
                    // Reached when both plane and ipv are null, so pimp must be set in that case.
                    return pimp.PartTypeForDisplay + " " + pimp.ToothNumberStringForDisplay;
                }
                return ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.AlignTop.SecondaryView"] + " " + ImplantPlanningHelper.GetImplantPlanningViewDefaultDescriptionString(ipv.ImplantPlanningViewType);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ToothPartForAlignment
    {
        public ToothPart tp;

        /// <summary>
        /// Tests the two reference-object types before falling back to the generic part type plus
        /// tooth number.
        /// </summary>
        public string Name
        {
            get
            {
                if(tp is ImplantPlanningReferenceDirectionObject)
                {
                    return (tp as ImplantPlanningReferenceDirectionObject).ReferenceDirectionName;
                }
                if (tp is ImplantPlanningGeneralReferencePlane)
                {
                    return (tp as ImplantPlanningGeneralReferencePlane).ReferencePlaneName;
                }
                return tp.PartTypeForDisplay + " " + tp.ToothNumberStringForDisplay;
            }
        }

        public string NameShort
        {
            get
            {
                return tp.ToothNumberStringForDisplay;
            }
        }
    }
    /// <summary>
    /// Bindable entry for one anchor pin, holding its library config, the placed pin (if any), the
    /// jaw and a fallback index label.
    /// </summary>
    public class ImplantPositioningProcessorControlAnchorPinEntry : System.ComponentModel.INotifyPropertyChanged
    {
        private DentalData.ImplantConfig _anchorPinConfig;
        private DentalData.ImplantPlanning.AnchorPin _currentAnchorPin;
        /// <summary>
        /// Static, so one brush built from the configured colour is shared by every entry.
        /// </summary>
        private static readonly System.Windows.Media.Brush _backgroundColorBrush = new System.Windows.Media.SolidColorBrush(DentalData.Config.ColorParams.GetColorWPF("LibraryViewPopupBackground"));
        private bool _anchorPinButtonMouseover = false;
        private SupplierItem _supplier;
        private string _initialIndex;

        public DentalData.ImplantConfig AnchorPinConfig
        {
            get
            {
                return _anchorPinConfig;
            }
            set
            {
                // Compares suppliers before assignment; null on both sides counts as unchanged,
                // while null to a config with supplier "X" counts as changed and rebuilds the
                // SupplierItem. A new config from the same supplier keeps the existing
                // SupplierItem.
                bool supplierChanged = _anchorPinConfig?.SelectedLibraryEntry.Supplier != value?.SelectedLibraryEntry.Supplier;
                _anchorPinConfig = value;
                if(supplierChanged)
                {
                    if (_anchorPinConfig != null)
                    {
                        this._supplier = new SupplierItem();
                        _supplier.SupplierName = _anchorPinConfig.SelectedLibraryEntry.Supplier;
                        _supplier.SupplierIcon = _anchorPinConfig.SelectedLibraryEntry.SupplierIconSource;
                    }
                    else
                    {
                        this._supplier = null;
                    }
                    OnPropertyChanged("Supplier");
                    OnPropertyChanged("ShowManufacturer");
                    OnPropertyChanged("InverseShowManufacturer");
                }
                // These depend on the config whether or not the supplier changed, so they are
                // always raised.
                OnPropertyChanged("AnchorPinConfig");
                OnPropertyChanged("DisplayInformation");
                OnPropertyChanged("LibraryColorBrush");
                OnPropertyChanged("TypeAndSubtypeName");
            }
        }
        public DentalData.ImplantPlanning.AnchorPin CurrentAnchorPin
        {
            get
            {
                return _currentAnchorPin;
            }
            set
            {
                _currentAnchorPin = value;
                OnPropertyChanged("PinIndex");
                OnPropertyChanged("PinIndexWithArrow");
                OnPropertyChanged("AnchorPinButtonTitle");
            }
        }
        public string AnchorPinButtonTitle
        {
            get
            {
                // PinIndex fills the {0} placeholder of the translated title, e.g. "#3".
                return string.Format(DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.AnchorPinButtonTitle"], PinIndex);
            }
        }
        /// <summary>
        /// Get-only auto property, assigned only in the constructor.
        /// </summary>
        public bool IsUpperJaw
        {
            get;
        }
        public string DisplayInformation
        {
            get
            {
                // Falls back to the translated prompt when there is no config or the helper
                // returns an empty system string.
                string systemType = LibraryViewPopupNew.GetSystemFromImplantLibraryEntry(AnchorPinConfig?.SelectedLibraryEntry);
                if(!string.IsNullOrEmpty(systemType))
                {
                    return systemType;
                }
                return DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.SelectAnchorPin"];
            }
        }
        public System.Windows.Media.SolidColorBrush LibraryColorBrush
        {
            get
            {
                // Null when there is no config or no reference colour, leaving the bound brush
                // unset; otherwise a new brush is built on each read.
                var refColor = AnchorPinConfig?.SelectedSubTypeOrTypeOrLibraryEntry?.ReferenceColor;
                if(refColor == null)
                {
                    return null;
                }
                return new System.Windows.Media.SolidColorBrush(DentalConfig.Utils.ColorUtil.ToWPFColor(refColor.Value));
            }
        }
        public System.Windows.Media.Brush BackgroundBrush
        {
            get
            {
                return _backgroundColorBrush;
            }
        }
        private string Typename
        {
            get
            {
                return AnchorPinConfig?.SelectedType?.DisplayInformation??"";
            }
        }
        private string SubtypeName
        {
            get
            {
                return AnchorPinConfig?.SelectedSubtype?.DisplayInformation ?? "";
            }
        }
        public string TypeAndSubtypeName
        {
            get
            {
                // Empty unless a subtype is selected: type "A" with subtype "B" gives "A, B",
                // while a type alone gives "".
                if(SubtypeName.Length > 0)
                {
                    return Typename + ", " + SubtypeName;
                }
                return "";
            }
        }
        /// <summary>
        /// Write-only; the hover state only drives whether the delete icon is shown.
        /// </summary>
        public bool AnchorPinButtonMouseover
        {
            set
            {
                _anchorPinButtonMouseover = value;
                OnPropertyChanged("ShowAnchorPinDeleteIcon");
            }
        }
        public bool ShowAnchorPinDeleteIcon
        {
            get
            {
                return _anchorPinButtonMouseover;
            }
        }
        public SupplierItem Supplier
        {
            get
            {
                return _supplier;
            }
        }
        public System.Windows.Visibility ShowManufacturer
        {
            get
            {
                if(Supplier == null)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }
        public System.Windows.Visibility InverseShowManufacturer
        {
            get
            {
                if (Supplier == null)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }
        public string PinIndex 
        {
            get 
            {
                // A placed pin's own index takes precedence; the stored label is shown only while
                // no pin is attached.
                if (CurrentAnchorPin == null) 
                { 
                    return _initialIndex; 
                } 
                return CurrentAnchorPin.PinIndex; 
            }
            set 
            {
                // Stores a display label, so setting "3" yields "#3"; it does not change an
                // attached pin's index.
                _initialIndex = $"#{value}";
                OnPropertyChanged("PinIndex");
                OnPropertyChanged("PinIndexWithArrow");
                OnPropertyChanged("AnchorPinButtonTitle");
            } 
        }
        public string PinIndexWithArrow
        {
            get
            {
                // Appends an up arrow for the upper jaw and a down arrow otherwise, e.g. "#3↑".
                return PinIndex + (IsUpperJaw ? "↑" : "↓");
            }
        }
        /// <summary>
        /// Assigns through the property setters, so the supplier item is built here; no handler can
        /// be subscribed yet, so the notifications raised during construction reach no one.
        /// </summary>
        public ImplantPositioningProcessorControlAnchorPinEntry(DentalData.ImplantConfig config, DentalData.ImplantPlanning.AnchorPin pin, bool isUpperJaw, int initialIndex)
        {
            this.AnchorPinConfig = config;
            this.CurrentAnchorPin = pin;
            this.IsUpperJaw = isUpperJaw;
            this.PinIndex = initialIndex.ToString();
        }
        /// <summary>
        /// Lets callers refresh the index bindings after the attached pin's own PinIndex changes,
        /// which this entry cannot observe.
        /// </summary>
        public void UpdatePinIndexUI()
        {
            OnPropertyChanged("PinIndex");
            OnPropertyChanged("PinIndexWithArrow");
            OnPropertyChanged("AnchorPinButtonTitle");
        }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each caller in this class passes the property name explicitly rather than relying on
        /// CallerMemberName.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
