/*
 * Acts as the WPF front end of a copy-and-paste tooth processor. It keeps three modes (copy,
 * mirror, extract) and four target types, and works out which ones are shown and selectable from
 * application settings, the processor's type and the current teeth. It pushes the chosen mode into
 * the processor (paste mode, extraction flag) and into the mouse-follow object. It also supplies
 * viewer defaults (part visibility, opacities, collider states) that differ in implant planning
 * mode, and builds the hint text and icon from popup, click-registration and mouse-follow state.
 * Most members dereference m_processor, so Processor must be assigned first. A mode change is
 * applied by setting SelectedMode and then awaiting UpdateAfterSelectedModeChange, which records
 * the applied mode in _ActiveMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.Config;
using DentalData.Services;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using DentalServices;
using GalaSoft.MvvmLight.CommandWpf;
using Image = System.Windows.Controls.Image;

namespace DentalProcessorControls
{
    using DentalConfig.Services.UI;

    /// <summary>
    /// Interaction logic for CopyAndPasteToothProcessorControl.xaml
    /// </summary>
    public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
    {
        #region private members
        public IUIMessagingService UIMessaging { get; set; } = new UIWindowsMessagingService();
        internal IResaveScandataService ResaveScandataService { get; set; } = new ResaveScandataService();
        private bool _segmentationPaintingRunning = false;
        /// <summary>
        /// Assigned only through the Processor setter, whose cast throws InvalidCastException for a
        /// non-null processor of another type.
        /// </summary>
        private CopyAndPasteToothProcessor m_processor; // reference to the object from the logical layer, usually within the same process or machine

        private bool _ignoreUncheckEvent;

        private bool _CopiedFromSitu;

        /// <summary>
        /// Holds the mode most recently applied by UpdateAfterSelectedModeChange.
        /// ExtractionModeChanged compares it with SelectedMode, and it stays unchanged after a
        /// UserBreakException so the switch is detected again on the next attempt.
        /// </summary>
        private Mode _ActiveMode;

        private bool _updateModesLocked;

        /// <summary>
        /// Other code indexes this list by position: [0] copy, [1] mirror, [2] extract
        /// (MirrorModeEnabled, UpdateCopyMirrorMode, UpdateEnabledModes). Reordering it changes
        /// what those lines act on. Mirror starts active, so SelectedMode returns mirror until
        /// something else is chosen.
        /// </summary>
        private List<Mode> _modes = new List<Mode>() // modes will always be displayed in this order
        {
            // 1. Copy Tooth
            new Mode()
            {
                // The ModeType values 0, 1 and 2 are the numbers that CopyModeActive,
                // MirrorModeActive, ExtractionModeSelected and ExtractionModeChanged compare
                // against.
                ModeType = 0,
                ImageKey = "CopyTooth",
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.ModeCopy"]
            },

            // 2. Mirror tooth and place it on the other jaw side
            new Mode()
            {
                ModeType = 1,
                ImageKey = "MirrorTooth",
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.ModeMirror"],
                IsActive = true,
            },

            // 3. Extract Tooth from implant situ
            new Mode()
            {
                ModeType = 2,
                ImageKey = "ExtractToothIcon",
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.ModeExtract"],
                IsEnabled = ApplicationSettings.CopyAndPasteExtractionModesEnabled
            }
        };

        private List<ViewerMouseEventArgs> enquedClicks = new List<ViewerMouseEventArgs>();

        private bool additionalClickMode;

        private Thumb thumb = new Thumb() { Width = 0, Height = 0 }; // on this hidden thumb MouseUp events will be received correctly from the mouse follow system

        /// <summary>
        /// Index 0 is the "None" entry, so the default-target setting is read with a +1 offset in
        /// UpdateEnabledModes. Index 3 (waxup) has its IsEnabled overwritten by the waxup
        /// availability check there.
        /// </summary>
        private CPTargetType[] _targetTypes = new CPTargetType[]
        {
            new CPTargetType
            {
                // The -1 cast is recognised again in UpdateEnabledModes through (int)TargetType ==
                // -1, where only this entry is kept for provisional pontics.
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.Target.None"],
                TargetType = (ToothPartType)(-1),
                IsEnabled = false,
                IsCurrentlyEnabled = false
            },
            new CPTargetType
            {
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.Target.SituScan"],
                TargetType = ToothPartType.IOSScan,
                IsEnabled = true,
                IsCurrentlyEnabled = true
            },
            new CPTargetType
            {
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.Target.LibraryModel"],
                TargetType = ToothPartType.InlayLibraryModel,
                IsEnabled = true,
                IsCurrentlyEnabled = true
            },
            new CPTargetType
            {
                Name = ConfigBase.Translation["CopyAndPasteToothProcessor.Target.Waxup"],
                TargetType = ToothPartType.Waxup,
                IsEnabled = false,
                IsCurrentlyEnabled = false
            },
        };

        private bool _hintIsOnTop = true;

        private bool _changeAxisActive;

        private bool _copyAnotherAllowerd;

        private bool _UndoEnabled;

        private bool _freeformingEnabled;

        private bool RawMode;

        private bool _CorrectPlacementVisible;

        private IProcessor _CorrectSituCachedInstance;

        private IProcessor _CorrectPlacementCachedInstance;

        private DentalGUIHelper.RelayCommand _GoToAdvancedPlacementCommand;

        private bool _AdvancedPlacement;

        private SatisfiedOrSelectOptionsViewModel _SatisfiedOrSelectOptionsViewModel;

        private bool _toothSelectionInitialized;

        private bool _clickEventsRegistered;

        private bool _isFreeforming;

        #endregion private members

        #region constructor

        /// <summary>
        /// In unit test mode the XAML is loaded only during self test; otherwise it is loaded on
        /// every construction.
        /// </summary>
        public CopyAndPasteToothProcessorControl()
        {
            if (!ApplicationSettings.UnitTestMode)
            {
                InitializeComponent();
            }
            else if (ApplicationSettings.IsInSelfTest)
            {
                InitializeComponent();
            }

            // Makes the XAML bindings resolve against this control's own properties, such as
            // Modes, SelectedMode and ActiveHint.
            DataContext = this;
        }

        #endregion constructor

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                m_processor = (CopyAndPasteToothProcessor)value;
                // Lets bindings on the undo/redo information refresh once a new processor is in
                // place.
                RaisePropertyChanged(nameof(UndoRedoControlInformation));
            }
        }

        // we establish a two-way MouseFollow property binding to mouseFollowObject.IsActive, but still respect that mouseFollowObject needs to be already available and not null (if not, MouseFollow shall return false) (also see CopyAndPasteToothProcessor)
        public bool MouseFollow
        {
            get
            {
                if (m_processor == null || mouseFollowObject == null || mouseFollowObject.Part == null)
                {
                    return false;
                }
                // Compares part identity, so a follow object that is active on some other part
                // still reads as false here.
                return mouseFollowObject.IsActive && mouseFollowObject.Part == m_processor.SegmentedTooth;
            }
            set
            {
                if (value)
                {
                    EnableMouseFollow();
                }
                else
                {
                    DisableMouseFollow(false);
                }
            }
        }

        public bool CopiedFromSitu
        {
            get
            {
                return _CopiedFromSitu;
            }
            set
            {
                // Re-runs UpdateCopyMirrorMode on every assignment, even when the value is
                // unchanged.
                _CopiedFromSitu = value;
                UpdateCopyMirrorMode();
            }
        }

        /// <summary>
        /// Mouse follow is offered only when the tooth was not copied from the situ scan and
        /// extraction is not selected.
        /// </summary>
        public bool MouseFollowAllowed => !CopiedFromSitu && !ExtractionModeSelected;

        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                // The base set is replaced in implant planning mode: everything except the source
                // input parts is hidden, the gingiva mask is kept visible and the meshes extracted
                // from DICOM data are hidden. The processor's own invisible parts are added in
                // every mode, so m_processor must not be null here.
                ToothPartTypeCollection visibleParts = base.DefaultInvisibleToothParts;

                if (ApplicationSettings.ImplantPlanningMode)
                {
                    visibleParts = ToothPartTypeCollection.All.Minus(m_processor.GetSourceInputParts());
                    visibleParts.Remove(ToothPartType.GingivaMask);
                    visibleParts.AddRange(ToothPartTypeCollection.MeshesExtractedFromDicomData);
                }

                visibleParts.AddRange(m_processor.DefaultInvisibleToothParts);

                return visibleParts;
            }
        }

        public override ToothPartTypeCollection DefaultVisibleToothParts
        {
            get
            {
                // This is the counterpart of DefaultInvisibleToothParts in planning mode: source
                // input parts plus the gingiva mask, minus the DICOM meshes. That keeps the
                // planning-mode parts of the two lists from overlapping.
                ToothPartTypeCollection visibleParts = base.DefaultVisibleToothParts;

                if (ApplicationSettings.ImplantPlanningMode)
                {
                    visibleParts = m_processor.GetSourceInputParts();
                    visibleParts.Add(ToothPartType.GingivaMask);
                    visibleParts.RemoveCollection(ToothPartTypeCollection.MeshesExtractedFromDicomData);
                }

                return visibleParts;
            }
        }

        public override List<Type> DefaultInvisibleViewerObjects
        {
            get
            {
                // In planning mode, DICOM scans, spline drawing interfaces and text objects are
                // added to the objects hidden by default.
                List<Type> visibleObjects = base.DefaultInvisibleViewerObjects;

                if (ApplicationSettings.ImplantPlanningMode)
                {
                    visibleObjects.Add(typeof(DicomScan));
                    visibleObjects.Add(typeof(SplineCurveDrawingInterface));
                    visibleObjects.Add(typeof(TextObject));
                }

                return visibleObjects;
            }
        }

        public override Dictionary<ToothPartType, double> DefaultOpacitiesToothParts
        {
            get
            {
                Dictionary<ToothPartType, double> opacities = base.DefaultOpacitiesToothParts;

                if (ApplicationSettings.ImplantPlanningMode)
                {
                    // Each source input part gets 0.9 opacity. Dictionary.Add requires that the
                    // base dictionary has no entry for these parts yet.
                    foreach (var inputPart in m_processor.GetSourceInputParts())
                    {
                        opacities.Add(inputPart, 0.9);
                    }
                }

                return opacities;
            }
        }

        public override Dictionary<ToothPartType, MouseColliderState> DefaultMouseColliderStatesToothParts
        {
            get
            {
                Dictionary<ToothPartType, MouseColliderState> mouseColliderStates = base.DefaultMouseColliderStatesToothParts;
                // Makes the intraoral scan a visual mouse collider, presumably so clicks on the
                // scan can be picked up. Add requires that the base has no IOSScan key.
                mouseColliderStates.Add(ToothPartType.IOSScan, MouseColliderState.Visual);
                return mouseColliderStates;
            }
        }

        public override bool AllowSaveSceneInCurrentState
        {
            get
            {
                // Returns true when no processor is set, even in planning mode.
                if (Processor != null && ApplicationSettings.ImplantPlanningMode)
                {
                    // this is a workaround because in the snapshot also the rgb texture is saved, but it has changed and cannot be undone, so we disable saving
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Takes the image file key from the Image's Tag and hands the image to
        /// VisualTreeConfigurator to build its source. UpdateHints calls it when the hint icon's
        /// Tag differs from ActiveHintImageKey; a null sender is ignored.
        /// </summary>
        public void ConfigureIcon(object sender, EventArgs args)
        {
            if (sender == null)
            {
                return;
            }

            var icon = sender as Image;
            string iconFilename = icon.Tag as string;
            VisualTreeConfigurator.CreateAndConfigureImageSource(sender as Image, iconFilename);
        }

        public List<Mode> Modes
        {
            get
            {
                // A new filtered list is built on each read, so the UI sees IsEnabled changes only
                // after PropertyChanged for Modes is raised.
                if (_modes == null)
                {
                    return new List<Mode>();
                }

                return _modes.Where(m => m.IsEnabled).ToList();
            }
        }

        public Mode SelectedMode
        {
            get
            {
                // Returns the first active mode among the enabled ones. It returns null when the
                // active mode is disabled or no mode is active.
                return Modes.FirstOrDefault(m => m.IsActive);
            }
            set
            {
                // Values outside the enabled modes are ignored. Because Modes holds no null
                // entries, null is ignored too.
                if (!Modes.Contains(value))
                {
                    return;
                }

                // All modes, disabled ones included, are cleared before the new one is set, so at
                // most one mode is active. For example, choosing Copy while Mirror is active
                // leaves only Copy with IsActive true.
                foreach (var md in _modes)
                {
                    md.IsActive = false;
                }

                if (value != null)
                {
                    value.IsActive = true;
                }
            }
        }

        /// <summary>
        /// Needs m_processor and its ActiveSegment to be set. Copy and extract both map to
        /// Translation paste mode, and only mirror maps to Mirror.
        /// </summary>
        public async Task UpdateAfterSelectedModeChange()
        {
            UpdateHints();

            m_processor.PasteMode = MirrorModeActive ? CopyAndPasteToothProcessor.PasteModeType.Mirror : CopyAndPasteToothProcessor.PasteModeType.Translation;
            m_processor.ActiveSegment.ExtractionModeActive = ExtractionModeSelected;

            if (mouseFollowObject != null && !ExtractionModeChanged)
            {
                // Don't update MirrorMode here when we just switched from or to Extraction Mode
                // because the inverted rendering (see UpdateMouseFollowPreviewRendering) works
                // differently compared to Copy/Mirror modes
                // This must be updated before UpdateExtractionMode, since the preview relies on MirrorMode state
                mouseFollowObject.MirrorMode = MirrorModeActive;
            }

            try
            {
                // ExtractionModeChanged is also true on the first call, when _ActiveMode is still
                // null, so the extraction state is applied once at the start.
                if (ExtractionModeChanged)
                {
                    await UpdateExtractionModeAsync();
                }
            }
            catch (UserBreakException)
            {
                // Do not set the _ActiveMode variable when a UserBreakException has happened, so we can check next time if Extraction Mode has to be activated / deactivated
                // Do not set the mode because we must not spam the messagebox
                return;
            }

            // Once recorded, ExtractionModeChanged reads false until the user moves into or out of
            // extract mode again.
            _ActiveMode = SelectedMode;
        }

        /// <summary>
        /// Ignores non-radio senders and clicks that arrive before a processor is set. The clicked
        /// button's DataContext is the Mode item it shows.
        /// </summary>
        private async void RadioButtonMode_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton) || m_processor == null)
            {
                return;
            }

            // The button's item is the mode chosen; set only when it changes, as setting it checks the button again.
            if (SelectedMode != ((RadioButton)sender).DataContext)
            {
                SelectedMode = (Mode)((RadioButton)sender).DataContext;
            }
            await UpdateAfterSelectedModeChange();
        }

        /// <summary>
        /// Returns true when (a) nothing has been applied yet and a mode is selected, (b) the
        /// applied and selected modes differ and one of them is extract (2), or (c) extract was
        /// applied and no mode is selected now. Copy (0) to mirror (1) gives false; copy to extract
        /// gives true.
        /// </summary>
        public bool ExtractionModeChanged
        {
            get
            {
                if (_ActiveMode == null && SelectedMode != null)
                {
                    return true;
                }

                if (_ActiveMode != null && SelectedMode != null
                    && _ActiveMode.ModeType != SelectedMode.ModeType
                    && (_ActiveMode.ModeType == 2 || SelectedMode.ModeType == 2))
                {
                    return true;
                }

                if (_ActiveMode != null && SelectedMode == null && _ActiveMode.ModeType == 2)
                {
                    return true;
                }

                return false;
            }
        }

        public bool MultipleModesAvailable
        {
            get
            {
                // Counts only enabled modes, so a single listed mode hides the mode choice in the
                // UI.
                return Modes.Count() > 1;
            }
        }

        public bool CopyModeActive
        {
            get
            {
                return SelectedMode != null && SelectedMode.ModeType == 0;
            }
        }

        public bool MirrorModeActive
        {
            get
            {
                return SelectedMode != null && SelectedMode.ModeType == 1;
            }
        }

        public bool MirrorModeEnabled
        {
            get
            {
                // Reads the mirror entry's IsEnabled directly. Its IsCurrentlyEnabled flag, which
                // UpdateCopyMirrorMode toggles, is not considered here.
                return _modes[1].IsEnabled;
            }
        }

        public bool ExtractionModeSelected
        {
            get
            {
                // need to be able to cancel IOSscan only extraction, situ-scan extraction and implant mode extraction
                // because we will use this mode state as a condition to decide whether the cancel button shall be enabled, only if the scan has been done previously of course
                if (m_processor != null && m_processor is VirtualToothExtractionProcessor)
                {
                    // A VirtualToothExtractionProcessor counts as extraction whatever mode is
                    // selected, so every check built on this property treats that processor as
                    // extract mode.
                    return true;
                }

                return SelectedMode != null && SelectedMode.ModeType == 2;
            }
        }

        private void UpdateCopyMirrorMode()
        {
            // Mirror is only marked not currently enabled, not disabled, so it stays listed. If
            // copy is not among the enabled modes, the SelectedMode setter ignores this
            // assignment.
            if (_CopiedFromSitu)
            {
                // switch to copy mode ...
                SelectedMode = _modes[0];

                // .. and disable mirror mode
                _modes[1].IsCurrentlyEnabled = false;
            }
            else
            {
                _modes[1].IsCurrentlyEnabled = true;

                // Mouse follow is bound again only outside extract mode, which matches
                // MouseFollowAllowed.
                if (!ExtractionModeSelected)
                {
                    SetMouseFollowObjectBinding(true);
                }
            }
        }

        /// <summary>
        /// Recomputes, for modes and target types, IsEnabled (listed at all) and IsCurrentlyEnabled
        /// (choosable now). It then repairs the selections and raises change notifications. While
        /// _updateModesLocked is set, the whole pass is skipped.
        /// </summary>
        public void UpdateEnabledModes()
        {
            if (_updateModesLocked)
            {
                return;
            }

            // Each pass starts from all targets enabled and narrows from there, so earlier
            // restrictions do not carry over.
            foreach (var tt in _targetTypes)
            {
                tt.IsEnabled = true;
            }

            // The "None" target is offered only in extract mode.
            _targetTypes[0].IsEnabled = ExtractionModeSelected;

            // CurrentTeeth takes precedence, and the processor's applicable teeth are used only
            // when it is null.
            List<Tooth> applicableTeeth = CurrentTeeth != null ? CurrentTeeth : ((IProcessor)m_processor).ApplicableTeeth;

            // The library-model target is dropped when that setting is off. Otherwise it is
            // dropped when inlay models are disabled and every applicable tooth has an inlay
            // reconstruction type, which includes the case of no applicable teeth.
            if (!ApplicationSettings.CopyAndPasteLibraryModelEnabled)
            {
                foreach (var tt in _targetTypes)
                {
                    if (tt.TargetType == ToothPartType.InlayLibraryModel)
                    {
                        tt.IsEnabled = false;
                    }
                }
            }
            else if (!ApplicationSettings.CopyAndPasteInlayModelEnabled)
            {
                // if no inlays are included, we can disable library model (if all are crowns/bridges/veneers)
                if (!applicableTeeth.Any(t => !ReconstructionTypeCollection.Inlays.Contains(t.ReconstructionType)))
                {
                    foreach (var tt in _targetTypes)
                    {
                        if (tt.TargetType == ToothPartType.InlayLibraryModel)
                        {
                            tt.IsEnabled = false;
                        }
                    }
                }
            }

            // The extraction processor hides both copy and mirror, leaving at most extract.
            if (m_processor != null && m_processor is VirtualToothExtractionProcessor)
            {
                _modes[0].IsEnabled = false;
                _modes[1].IsEnabled = false;
            }

            // && binds tighter than ||, so this reads (setting on && (outside wizard || not
            // expert-only)) || extraction processor. With the setting on, inside a wizard and
            // expert-only set, extract shows only for the extraction processor.
            _modes[2].IsEnabled = ApplicationSettings.CopyAndPasteExtractionModesEnabled && (!IsInsideWizard || !ApplicationSettings.CopyAndPasteExtractionModesEnabled_OnlyInExpert) || (m_processor != null && m_processor is VirtualToothExtractionProcessor);
            // Extract is selectable only for a single-tooth segment whose source was not copied
            // from a reconstruction.
            _modes[2].IsCurrentlyEnabled = !CurrentSegmentIsMultiple && !IsCopiedFromReconstruction;

            // Inside a wizard, a prepared tooth hides extract unless the processor itself is an
            // extraction processor.
            if (CurrentTooth != null && ReconstructionTypeCollection.PreparedTeeth.Contains(CurrentTooth.ReconstructionType) && m_processor != null && !(m_processor is VirtualToothExtractionProcessor) && IsInsideWizard)
            {
                _modes[2].IsEnabled = false;
            }

            if (ApplicationSettings.ProvisionalPonticExtractInWizard && CurrentTooth != null && CurrentTooth[ToothPartType.ProvisionalPonticConnectorAxis] != null && m_processor is VirtualToothExtractionProcessor)
            {
                // if provisional pontic active, only remove target is allowed
                foreach (var tt in _targetTypes)
                {
                    // This keeps only the "None" entry, the one whose TargetType is -1.
                    tt.IsEnabled = (int)tt.TargetType == -1;
                }
            }

            // Waxup is listed when its setting is on and at least one applicable tooth has a waxup
            // reconstruction type.
            bool waxupAvailable = ApplicationSettings.CopyAndPasteWaxupEnabled
                                    && applicableTeeth.Any(t => ReconstructionTypeCollection.Waxups.Contains(t.ReconstructionType));

            _targetTypes[3].IsEnabled = waxupAvailable;

            // Extract outranks mirror. An extraction processor with mirror selected still yields
            // 2.
            int currentModeType = 0; // copy mode
            if (MirrorModeActive)
            {
                currentModeType = 1; // mirror mode
            }
            if (ExtractionModeSelected)
            {
                currentModeType = 2; // extract mode
            }

            foreach (CPTargetType tt in _targetTypes)
            {
                // check if source is inside applicable teeth (needed while sepcial scan is processed because 2222-6 and the neighbouring teeth should not have this option)
                if (!applicableTeeth.Any(t =>
                {
                    IEnumerable<Tooth> teeth = new List<Tooth>() { t };

                    return string.IsNullOrWhiteSpace(FilterValidTeeth(ref teeth, tt, false));
                }))
                {
                    tt.IsEnabled = false;
                }
            }

            // IsCurrentlyEnabled is reset and then cleared by any failing check. These checks
            // dereference m_processor.ActiveSegment, so a processor is required here.
            foreach (var tt in _targetTypes)
            {
                tt.IsCurrentlyEnabled = true;
                if (m_processor.ActiveSegment.SourceScan != null && !AllowedSourceParts.Contains(m_processor.ActiveSegment.SourceScan.PartType))
                {
                    tt.IsCurrentlyEnabled = false;
                }

                // only copy is allowed on multiple teeth
                if (!ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled && CurrentSegmentIsMultiple && tt.TargetType == ToothPartType.InlayLibraryModel)
                {
                    tt.IsCurrentlyEnabled = false;
                }

                if (m_processor.SegmentedTooth != null && !ToothNumberAllowedForMode(m_processor.SegmentedTooth.Teeth, tt, currentModeType))
                {
                    tt.IsCurrentlyEnabled = false;
                }

                // temporarily disable copy&paste options that do not match special scan styles
                IEnumerable<Tooth> applicableTeeth_ = applicableTeeth;
                // The filter gets a separate local reference by ref, so any reassignment inside it
                // does not replace applicableTeeth for the next target.
                if (!string.IsNullOrWhiteSpace(FilterValidTeeth(ref applicableTeeth_, tt, false)))
                {
                    tt.IsCurrentlyEnabled = false;
                }
            }

            // Falls back to the first enabled mode, and SelectedMode stays null if there is none.
            if (SelectedMode == null || !SelectedMode.IsEnabled)
            {
                SelectedMode = Modes.FirstOrDefault();
            }

            if (SelectedTargetType == null || !SelectedTargetType.IsEnabled || !SelectedTargetType.IsCurrentlyEnabled)
            {
                // first try to use default setting
                CPTargetType ctt = _targetTypes[ApplicationSettings.CopyAndPasteDefaultTargetType + 1];
                if (!ctt.IsEnabled || !ctt.IsCurrentlyEnabled)
                {
                    // else take the first available
                    ctt = SelectedTargetType = ActiveTargetTypes.Where(tt => tt.IsCurrentlyEnabled).FirstOrDefault();
                }

                SelectedTargetType = ctt;
            }

            // Notifications are raised only after all flags are final, so the UI rebuilds once
            // from a consistent state.
            RaisePropertyChanged(nameof(Modes));

            RaisePropertyChanged(nameof(ActiveTargetTypes));
            RaisePropertyChanged(nameof(ActiveTargetTypesCount));

            RaisePropertyChanged(nameof(MultipleModesAvailable));
        }

        public bool IsCopiedFromReconstruction
        {
            get
            {
                // Returns false when any link in the processor, segment and source scan chain is
                // missing.
                if (m_processor == null || m_processor.ActiveSegment == null || m_processor.ActiveSegment.SourceScan == null)
                {
                    return false;
                }

                // True when the source scan's part type is one of the processor's reconstruction
                // input parts.
                return m_processor.GetSourceReconstructionInputParts().Contains(m_processor.ActiveSegment.SourceScan.PartType);
            }
        }

        /// <summary>
        /// True when no async helper is attached.
        /// </summary>
        public bool IsCalculationNotRunning => this.AsyncAwaitHelper == null || !this.AsyncAwaitHelper.IsRunningGUIState;

        private bool _isReattached;
        public string ActiveHintImageKey
        {
            get
            {
                // The click icon appears only while click events are registered and the tooth
                // number popup is closed.
                if (_clickEventsRegistered && !PopupIsOpen)
                {
                    return "clickScan";
                }

                return "InfoIcon";
            }
        }

        public string ActiveHint
        {
            get
            {
                // Checked in priority order: popup, then the click-registered cases (mouse follow
                // before extraction before additional click), then a running calculation. For
                // example, mouse follow with extract selected shows the mouse-follow hint.
                if (PopupIsOpen)
                {
                    return ConfigBase.Translation["CopyAndPasteToothProcessor.SelectToothNumber"];
                }

                if (_clickEventsRegistered)
                {
                    if (MouseFollow)
                    {
                        return ConfigBase.Translation["CopyAndPasteToothProcessor.MouseFollowHint"];
                    }

                    if (ExtractionModeSelected)
                    {
                        return ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectExtractionHint1"];
                    }

                    if (AdditionalClickMode)
                    {
                        return ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectAdditionalHint"];
                    }
                    else
                    {
                        return ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectHint1"];
                    }
                }

                if (!IsCalculationNotRunning)
                {
                    // Unlike the other hints, this text is a literal and is not translated.
                    return "is running";
                }

                return null;
            }
        }

        public string ActiveHintAddition
        {
            get
            {
                // The bridge search uses only the jaw of the source scandata, and all teeth when
                // IsUpper is unknown. The addition appears only when a target is chosen, extract
                // is off, more than one tooth applies and the popup is closed.
                if (MouseFollow)
                {
                    bool? isUpper = m_processor.SourceScandata?.IsUpper;
                    bool isMultiTeething = ToothSorter.FindBridges(!isUpper.HasValue ? GetJaw().Teeth : isUpper.Value ? GetJaw().UpperTeeth : GetJaw().LowerTeeth, false).Any(b => b.Count > 1);
                    if (SelectedTargetType != null && !ExtractionModeSelected && ((IProcessor)m_processor).ApplicableTeeth.Count > 1 && !PopupIsOpen)
                    {
                        if (SelectedTargetType.TargetType != ToothPartType.InlayLibraryModel || ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled)
                        {
                            // Shown unless the setting suppresses it in projects without a bridge;
                            // a bridge here means a group with more than one tooth.
                            if (!ApplicationSettings.CopyAndPasteDontShowBridgeHintWithoutBridgesInProject || isMultiTeething)
                            {
                                return ConfigBase.Translation["CopyAndPasteToothProcessor.DetectAdditional"];
                            }
                        }
                    }
                }
                return null;
            }
        }

        private void UpdateHints()
        {
            // The comparison is made before the change is raised, and the icon is rebuilt only
            // when its Tag differs from the new key. A null hintIcon counts as changed, and
            // ConfigureIcon then returns without doing anything.
            bool iconChanged = this.hintIcon?.Tag as string != ActiveHintImageKey;

            RaisePropertyChanged("ActiveHintImageKey");

            if (iconChanged)
            {
                ConfigureIcon(this.hintIcon, new EventArgs());
            }

            RaisePropertyChanged("ActiveHint");
            RaisePropertyChanged("ActiveHintAddition");
        }

        public bool AdditionalClickMode
        {
            get
            {
                return additionalClickMode;
            }
            set
            {
                additionalClickMode = value;
                // Turning additional-click mode on turns mouse follow off, and turning it off
                // turns mouse follow back on.
                MouseFollow = !value;
                ((Viewer)GetScene()).OnViewerKeyUp -= CopyAndPasteToothProcessorControl_OnViewerKeyUp;
                // The handler is always removed first and then re-added only when the mode is on,
                // so it is never attached twice. GetScene must return a Viewer, or the casts
                // throw.
                if (value)
                {
                    ((Viewer)GetScene()).OnViewerKeyUp += CopyAndPasteToothProcessorControl_OnViewerKeyUp;
                }
                UpdateHints();
            }
        }


        public bool MarginTabAllowed
        {
            get
            {
                // The tab needs the setting off, raw mode off and a single-tooth segment. It also
                // needs the margin or segmentation-correction tab to be selected already, or undo
                // to be enabled, so the tab stays available while it is in use.
                return !ApplicationSettings.CopyAndPasteNoMarginTab && !RawMode && !CurrentSegmentIsMultiple && ((tabMargin != null && tabMargin.IsSelected) || (tabSegmentationCorrection != null && tabSegmentationCorrection.IsSelected) || UndoEnabled);
            }
        }

        public bool SegmentationTabAllowed => UndoEnabled;

        /// <summary>
        /// can be called by C# code, for example undo hotkey
        /// </summary>
        bool IUndoRedo.Undo()
        {
            // The shortcut does the same as clicking the undo button, and only when that button
            // could be clicked. Otherwise it returns false to signal that nothing was undone.
            if (this.IsVisible && this.IsEnabled && undoClickButton.IsVisible && undoClickButton.IsEnabled)
            {
                this.undoClickButton_Click(null, null);
                return true;
            }

            return false;
        }

        bool IUndoRedo.Redo()
        {
            // Redo is not supported, so this reports that nothing was done.
            return false;
        }

        private void RaiseChangePonticOrGingivaPropertiesChanged()
        {
            // These three flags are raised together because each one is derived from the same
            // extraction and undo state.
            RaisePropertyChanged(nameof(CollapseGingivaCurrentlyAllowed));
            RaisePropertyChanged(nameof(ChangeAxisCurrentlyAllowed));
            RaisePropertyChanged(nameof(ChangePonticOrGingivaCurrentlyAllowed));
        }

        public bool ChangePonticOrGingivaCurrentlyAllowed => CollapseGingivaCurrentlyAllowed || ChangePonticExtensionDirectionCurrentlyAllowed;

        /// <summary>
        /// Collapsing the gingiva is possible only once an extraction result can be undone.
        /// </summary>
        public bool CollapseGingivaCurrentlyAllowed => UndoEnabled && ExtractionModeSelected;

        public bool ChangeAxisCurrentlyAllowed => ChangeCollapseGingivaDirectionCurrentlyAllowed || ChangePonticExtensionDirectionCurrentlyAllowed;

        public bool ChangeCollapseGingivaDirectionCurrentlyAllowed => ExtractionModeSelected && ApplicationSettings.VirtualToothExtractionAllowChangeCollapseGingivaDirection;

        private ToothPart runningOnPart = null;

        private AngleEditInterface editInterface = null;

        /// <summary>
        /// Nullable, so "no backup stored" differs from a stored opacity value;
        /// _SourceScanOpacityBackup works the same way.
        /// </summary>
        private double? _opacityBackup = null;
        bool tscSelectionConfirmed = false;
        bool msgBoxOpen = false;

        private bool popUpIsOpen = false;

        private double? _SourceScanOpacityBackup = null;

        private UpdateAdditionalExtractionAreaManaged additionalAreaUpdater = null;

        private bool segmentationPaintingChanged = false;

        private bool segmentationPaintingChangedSinceLastBackup = false;
    }
}
