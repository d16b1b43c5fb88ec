/*
 * Wraps one prescription tooth as a bindable view model that checks its option flags against the
 * tooth's integrity state. Extracted, Unmovable, Attachment, Crown and Veneer each pass through to
 * the tooth, but a value is remembered only while the current integrity allows the user to change
 * it. When ToothIntegrity changes, remembered values are first restored for flags that are now
 * allowed, and then flags that the new state disallows are forced to false. An engine-imposed
 * unmovable lock is kept separately and combined into Unmovable. Open-gap options read and write
 * the tooth's shared GapModeSettings.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using DentalConfig;
using DentalData;
using DentalProcessorControls.Ortho.Utils;
using ToothIntegrity = DentalData.SolverenOrtho.Model.ToothIntegrity;


namespace DentalProcessorControls.Ortho.RxForm
{
    [DebuggerDisplay("RxToothWrapper ({ToothNumber})")]
    public class RxToothWrapper: NotifyProperty
    {
        #region fields

        /// <summary>
        /// The wrapped tooth holds the actual flags; this class adds rules and change notifications
        /// around it.
        /// </summary>
        private readonly DentalData.SolverenOrtho.Model.RxTooth _tooth;
        private readonly bool _hasTwoNeighbors;
        /// <summary>
        /// Remembers the user's gap size even while automatic mode is selected, so switching back
        /// to user-defined can restore it.
        /// </summary>
        private double _userDefinedGapSize;
        /// <summary>
        /// Last value the user set for each flag while it was allowed, restored when the integrity
        /// state allows the flag again.
        /// </summary>
        private bool _lastUserValueForExtracted;
        /// <summary>
        /// Lock set from outside by the engine; it is not written to the tooth and only combined
        /// into Unmovable.
        /// </summary>
        private bool _isUnmovableByEngine;
        private bool _lastUserValueForUnmovable;
        private bool _lastUserValueForAttachment;
        private bool _lastUserValueForCrown;
        private bool _lastUserValueForVeneer;
        #endregion


        #region constructor

        public RxToothWrapper(DentalData.SolverenOrtho.Model.RxTooth tooth, int toothNumber, bool hasTwoNeighbors)
        {
            _tooth = tooth;
            _hasTwoNeighbors = hasTwoNeighbors;
            ToothNumber = toothNumber;

            // Seeds the remembered size from a stored user value; otherwise it stays 0 until the
            // user enters one.
            if (GapModeSettings.IsGapSizeSetByUser)
            {
                UserDefinedGapSize = GapModeSettings.GapSize;
            }
        }

        #endregion


        public int ToothNumber { get; }

        /// <summary>
        /// Plain pass-through to the tooth that raises a notification only on a real change.
        /// </summary>
        public bool ExistsOnlyForUi
        {
            get => _tooth.ExistsOnlyForUi;
            set
            {
                if (_tooth.ExistsOnlyForUi == value)
                {
                    return;
                }
                _tooth.ExistsOnlyForUi = value;

                NotifyPropertyChanged(nameof(ExistsOnlyForUi));
            }
        }

        #region open-gap mode

        public DentalData.SolverenOrtho.Model.GapModeSettings GapModeSettings => _tooth.GapModeSettings;

        /// <summary>
        /// Computed on each read from the automatic size in the current culture.
        /// </summary>
        public string OpenGapAutomaticSizeDisplay => ConfigBase.Translation.StringFormat(
            "RxForm.GapMode.OpenGapAutomatic.Label",
            GapModeSettings.AutomaticGapSize.ToString(
                System.Globalization.CultureInfo.CurrentCulture
            )
        );

        /// <summary>
        /// This flag and IsOpenGapModeUserDefinedSelected act like a radio pair over one settings
        /// object: setting true switches the mode, while setting false changes nothing and only
        /// raises a notification.
        /// </summary>
        public bool IsOpenGapModeAutomaticSelected
        {
            get => GapModeSettings.SelectedMode == OrthoGapMode.OpenGap && !GapModeSettings.IsGapSizeSetByUser;

            set
            {
                if (value == IsOpenGapModeAutomaticSelected)
                {
                    return;
                }

                if (value)
                {
                    GapModeSettings.SelectedMode = OrthoGapMode.OpenGap;
                    GapModeSettings.IsGapSizeSetByUser = false;
                    // the next line is probably redundant, but we emphasise that we want an automatic size.
                    GapModeSettings.GapSize = GapModeSettings.AutomaticGapSize;
                }

                NotifyPropertyChanged(nameof(IsOpenGapModeAutomaticSelected));
            }
        }

        public bool IsOpenGapModeUserDefinedSelected
        {
            get => GapModeSettings.SelectedMode == OrthoGapMode.OpenGap && GapModeSettings.IsGapSizeSetByUser;
            set
            {
                if (value == IsOpenGapModeUserDefinedSelected)
                {
                    return;
                }

                if (value)
                {
                    GapModeSettings.SelectedMode = OrthoGapMode.OpenGap;
                    GapModeSettings.IsGapSizeSetByUser = true;
                    // Applies the remembered user size, so switching back from automatic mode
                    // brings back the user's earlier value.
                    GapModeSettings.GapSize = UserDefinedGapSize;
                }

                NotifyPropertyChanged(nameof(IsOpenGapModeUserDefinedSelected));
            }
        }

        /// <summary>
        /// Changes smaller than 0.00001 are ignored, e.g. 1.0 to 1.000005. The size is written to
        /// the settings only while user-defined mode is active; otherwise it is just kept for
        /// later.
        /// </summary>
        public double UserDefinedGapSize
        {
            get => _userDefinedGapSize;
            set
            {
                if (Math.Abs(_userDefinedGapSize - value) < 0.00001)
                {
                    return;
                }

                if (IsOpenGapModeUserDefinedSelected)
                {
                    GapModeSettings.GapSize = value;
                }

                _userDefinedGapSize = value;

                NotifyPropertyChanged(nameof(UserDefinedGapSize));
            }
        }

        #endregion


        public string ToothNumberForDisplay => I18nProvider.GetToothNumberForDisplay(ToothNumber);


        public bool Extracted
        {
            get => _tooth.Extracted;
            set
            {
                if (_tooth.Extracted == value)
                {
                    return;
                }

                // Values forced by the ToothIntegrity setter arrive while the flag is disallowed,
                // so they never overwrite the remembered user choice.
                if (IsAllowedToChangeToExtracted)
                {
                    _lastUserValueForExtracted = value;
                }
                _tooth.Extracted = value;

                NotifyPropertyChanged(nameof(Extracted));
            }
        }

        public bool IsAllowedToChangeToExtracted => ToothIntegrity is
            ToothIntegrity.MissingOmit or ToothIntegrity.ReplacementPlanned;


        /// <summary>
        /// Reads as true when either the user or the engine set it, but the setter compares against
        /// and writes only the tooth's own flag. With the engine lock on and a stored false,
        /// reading gives true and setting true still stores true.
        /// </summary>
        public bool Unmovable
        {
            get => _tooth.Unmovable || IsUnmovableByEngine;
            set
            {
                if (_tooth.Unmovable == value)
                {
                    return;
                }

                // Never true while the engine lock is on, so engine-forced states are never
                // remembered as user choices.
                if (IsAllowedToChangeUnmovable)
                {
                    _lastUserValueForUnmovable = value;
                }
                _tooth.Unmovable = value;

                NotifyPropertyChanged(nameof(Unmovable));
            }
        }

        private bool ShouldUnmovableBeDisabledByToothIntegrity =>
            ToothIntegrity is ToothIntegrity.MissingOmit or ToothIntegrity.ReplacementPlanned;

        public bool IsUnmovableByEngine
        {
            get => _isUnmovableByEngine;
            set
            {
                if (_isUnmovableByEngine == value)
                {
                    return;
                }

                // Unmovable and IsAllowedToChangeUnmovable both depend on this flag, so all three
                // are notified.
                _isUnmovableByEngine = value;
                NotifyPropertyChanged(nameof(IsUnmovableByEngine));
                NotifyPropertyChanged(nameof(IsAllowedToChangeUnmovable));
                NotifyPropertyChanged(nameof(Unmovable));
            }
        }

        public bool IsAllowedToChangeUnmovable => !ShouldUnmovableBeDisabledByToothIntegrity && !IsUnmovableByEngine;

        public bool Attachment
        {
            get => _tooth.Attachment;
            set
            {
                if (_tooth.Attachment == value)
                {
                    return;
                }

                if (IsAllowedToChangeToAttachment)
                {
                    _lastUserValueForAttachment = value;
                }

                _tooth.Attachment = value;
                NotifyPropertyChanged(nameof(Attachment));
            }
        }

        /// <summary>
        /// Attachment is allowed for present or restored teeth and for planned restorations, but
        /// not for missing or replacement teeth.
        /// </summary>
        public bool IsAllowedToChangeToAttachment => ToothIntegrity is ToothIntegrity.Residual
                                                     or ToothIntegrity.PreviouslyReconstructed
                                                     or ToothIntegrity.RestorativePlanned;

        public bool Crown
        {
            get => _tooth.Crown;
            set
            {
                if (_tooth.Crown == value)
                {
                    return;
                }

                if (IsAllowedToChangeToCrown)
                {
                    _lastUserValueForCrown = value;
                }

                _tooth.Crown = value;
                NotifyPropertyChanged(nameof(Crown));
            }
        }

        /// <summary>
        /// Crown and veneer are both allowed only for a planned restoration.
        /// </summary>
        public bool IsAllowedToChangeToCrown => ToothIntegrity is ToothIntegrity.RestorativePlanned;

        public bool Veneer
        {
            get => _tooth.Veneer;
            set
            {
                if (_tooth.Veneer == value)
                {
                    return;
                }

                if (IsAllowedToChangeToVeneer)
                {
                    _lastUserValueForVeneer = value;
                }

                _tooth.Veneer = value;
                NotifyPropertyChanged(nameof(Veneer));
            }
        }

        public bool IsAllowedToChangeToVeneer => ToothIntegrity is ToothIntegrity.RestorativePlanned;

        /// <summary>
        /// Example: Residual to RestorativePlanned with a remembered crown of true. The first
        /// switch, keyed on Residual, restores Crown to true because crowns are now allowed, and
        /// the second forces Extracted to false. Going back to Residual forces Crown to false while
        /// it is disallowed, so the remembered true is kept.
        /// </summary>
        public ToothIntegrity ToothIntegrity
        {
            get => _tooth.ToothIntegrity;
            set
            {
                if (_tooth.ToothIntegrity == value)
                {
                    return;
                }

                var previousToothIntegrity = _tooth.ToothIntegrity;
                // The new value is stored before either switch, so every IsAllowed check below
                // sees the new integrity.
                _tooth.ToothIntegrity = value;

                // we need to store state in the setters, if the new tooth integrity value forbids us to set a property
                switch (previousToothIntegrity)
                {
                    case ToothIntegrity.PreviouslyReconstructed:
                    case ToothIntegrity.Residual:
                        if (IsAllowedToChangeToExtracted)
                        {
                            Extracted = _lastUserValueForExtracted;
                        }
                        if (IsAllowedToChangeToCrown)
                        {
                            Crown = _lastUserValueForCrown;
                        }
                        if (IsAllowedToChangeToVeneer)
                        {
                            Veneer = _lastUserValueForVeneer;
                        }
                        break;

                    case ToothIntegrity.RestorativePlanned:
                        if (IsAllowedToChangeToExtracted)
                        {
                            Extracted = _lastUserValueForExtracted;
                        }
                        break;

                    case ToothIntegrity.ReplacementPlanned:
                    case ToothIntegrity.MissingOmit:
                        if (IsAllowedToChangeUnmovable)
                        {
                            Unmovable = _lastUserValueForUnmovable;
                        }
                        if (IsAllowedToChangeToAttachment)
                        {
                            Attachment = _lastUserValueForAttachment;
                        }
                        if (IsAllowedToChangeToCrown)
                        {
                            Crown = _lastUserValueForCrown;
                        }
                        if (IsAllowedToChangeToVeneer)
                        {
                            Veneer = _lastUserValueForVeneer;
                        }
                        break;
                }


                // Second phase: force off every flag the new state disallows; these writes happen
                // while the flag is disallowed, so they are not remembered.
                switch (_tooth.ToothIntegrity)
                {
                    case ToothIntegrity.PreviouslyReconstructed:
                    case ToothIntegrity.Residual:
                        Extracted = false;
                        Crown = false;
                        Veneer = false;
                        break;

                    case ToothIntegrity.RestorativePlanned:
                        Extracted = false;
                        break;

                    case ToothIntegrity.ReplacementPlanned:
                    case ToothIntegrity.MissingOmit:
                        // While the engine lock is on, the stored user flag is left untouched.
                        if (!IsUnmovableByEngine)
                        {
                            Unmovable = false;
                        }
                        Attachment = false;
                        Crown = false;
                        Veneer = false;
                        break;
                }

                // The allowed flags and IsGap are computed from integrity, so bindings to them
                // must be told it changed.
                NotifyPropertyChanged(nameof(ToothIntegrity));
                NotifyPropertyChanged(nameof(IsAllowedToChangeToExtracted));
                NotifyPropertyChanged(nameof(IsAllowedToChangeUnmovable));
                NotifyPropertyChanged(nameof(IsAllowedToChangeToAttachment));
                NotifyPropertyChanged(nameof(IsAllowedToChangeToCrown));
                NotifyPropertyChanged(nameof(IsAllowedToChangeToVeneer));
                NotifyPropertyChanged(nameof(IsGap));
            }
        }

        /// <summary>
        /// A missing or to-be-replaced tooth counts as a gap only when it has teeth on both sides,
        /// as given at construction.
        /// </summary>
        public bool IsGap => _hasTwoNeighbors &&
                             ToothIntegrity is ToothIntegrity.ReplacementPlanned or ToothIntegrity.MissingOmit;
    }
}
