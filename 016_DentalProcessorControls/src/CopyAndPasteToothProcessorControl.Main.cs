using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    // The members of CopyAndPasteToothProcessorControl that its other files use and none of them holds.
    public partial class CopyAndPasteToothProcessorControl
    {
        // The processor's mouse follow object (see MouseFollow).
        private MouseFollowObject mouseFollowObject => m_processor?.MouseFollowObject;

        // Setting Processor announces a new UndoRedoControlInformation: it is the processor's.
        public UndoRedoControlInformation UndoRedoControlInformation => m_processor?.UndoRedoControlInformation;

        public bool CorrectPlacementVisible => _CorrectPlacementVisible;

        public bool TouchScreenWasUsed { get; set; }

        public bool AdvancedPlacement
        {
            get => _AdvancedPlacement;
            set
            {
                _AdvancedPlacement = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowAdvancedAsCheckbox { get; set; }

        public bool AdvancedPlacementEnabled { get; set; }

        public bool AdvancedPlacementPossible { get; set; }

        public ICommand GoToAdvancedPlacementCommand => _GoToAdvancedPlacementCommand;

        public bool CorrectPlacementTemporarilyDisabled { get; set; }

        public string CorrectPlacementTemporarilyDisabledHelpText { get; set; }

        private CPTargetType _SelectedTargetType;

        public CPTargetType SelectedTargetType
        {
            get => _SelectedTargetType;
            set
            {
                _SelectedTargetType = value;
                RaisePropertyChanged();
            }
        }

        // Like Modes, the list shows the targets that are enabled.
        public List<CPTargetType> ActiveTargetTypes => _targetTypes.Where(tt => tt.IsEnabled).ToList();

        public int ActiveTargetTypesCount => ActiveTargetTypes.Count;

        public bool UndoEnabled
        {
            get => _UndoEnabled;
            set
            {
                _UndoEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool ChangeAxisActive
        {
            get => _changeAxisActive;
            set
            {
                _changeAxisActive = value;
                RaisePropertyChanged();
            }
        }

        public bool ChangePonticExtensionDirectionCurrentlyAllowed { get; set; }

        // The popup that asks for the tooth number.
        public bool PopupIsOpen => popUpIsOpen;

        // A new copy spans several teeth (Ctrl-click).
        public bool CurrentSegmentIsMultiple { get; set; }

        // The teeth the host's step works on (the wizard's); null when it works on the processor's applicable teeth.
        public List<Tooth> CurrentTeeth { get; set; }

        public Tooth CurrentTooth => CurrentTeeth?.FirstOrDefault();

        // Parts a copy may start from: the processor's source parts and the reconstructions it can copy.
        public ToothPartTypeCollection AllowedSourceParts => m_processor.GetSourceInputParts().Join(m_processor.GetSourceReconstructionInputParts());

        public int AdditionalSegmentationModeSetting { get; set; }

        public bool ToothNumberAvailable => m_processor?.SegmentedTooth?.Tooth != null && ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber);

        public string ToothNumberDescription => ToothNumberAvailable ? m_processor.SegmentedTooth.Tooth.ToothNumber.ToString() : string.Empty;

        // The properties a replayed copy changes, announced by HandleModifiedAspects.
        private readonly List<string> List_Modified_Aspects_COPYANDPASTE = new List<string> { nameof(UndoEnabled), nameof(MouseFollow), nameof(CopiedFromSitu) };

        private void HandleModifiedAspects(List<string> aspects)
        {
            foreach (string aspect in aspects)
            {
                RaisePropertyChanged(aspect);
            }
        }

        private bool IsFreeforming() => _isFreeforming;

        private void SwitchToTab(TabItem tab)
        {
            if (tab != null)
            {
                tab.IsSelected = true;
            }
        }

        // The segmented tooth follows the mouse until it is placed.
        private void EnableMouseFollow()
        {
            if (mouseFollowObject != null)
            {
                mouseFollowObject.Part = m_processor.SegmentedTooth;
                mouseFollowObject.MirrorMode = MirrorModeActive;
                mouseFollowObject.IsActive = true;
            }
            RaisePropertyChanged(nameof(MouseFollow));
            UpdateHints();
        }

        private void DisableMouseFollow(bool reset)
        {
            if (mouseFollowObject != null)
            {
                if (reset)
                {
                    mouseFollowObject.Reset(true);
                }
                mouseFollowObject.IsActive = false;
            }
            RaisePropertyChanged(nameof(MouseFollow));
            UpdateHints();
        }

        private void SetMouseFollowObjectBinding(bool mirrorFollowsMode)
        {
            if (mouseFollowObject != null && mirrorFollowsMode)
            {
                mouseFollowObject.MirrorMode = MirrorModeActive;
            }
            RaisePropertyChanged(nameof(MouseFollow));
        }

        // -1: no number found. Otherwise the number of the first tooth of the clicked part or of a part under the mouse.
        private int FindTargetToothNumber(ToothPart clickedPart, List<ObjectPartInfo> objectsUnderMouse)
        {
            IEnumerable<ToothPart> parts = new[] { clickedPart }.Concat((objectsUnderMouse ?? new List<ObjectPartInfo>()).Select(o => o.ViewerObject as ToothPart));
            foreach (ToothPart part in parts)
            {
                if (part?.Tooth != null && ToothSorter.VALID_TOOTH_NUMBER(part.Tooth.ToothNumber))
                {
                    return part.Tooth.ToothNumber;
                }
            }
            return -1;
        }

        // Gives the copy the tooth of that number in the jaw; -1 leaves it without one.
        private void SetToothNumber(int toothNumber)
        {
            Tooth tooth = GetJaw()?.Teeth.FirstOrDefault(t => t.ToothNumber == toothNumber);
            if (tooth != null && m_processor?.SegmentedTooth != null)
            {
                m_processor.SegmentedTooth.Tooth = tooth;
            }
            RaisePropertyChanged(nameof(ToothNumberDescription));
            RaisePropertyChanged(nameof(ToothNumberAvailable));
        }

        // The target type set by ApplicationSettings.CopyAndPasteDefaultTargetType (index + 1, as UpdateEnabledModes reads it).
        private void SetTargetModeFromApplicationSetting(bool force)
        {
            if (force || SelectedTargetType == null)
            {
                SelectedTargetType = _targetTypes[ApplicationSettings.CopyAndPasteDefaultTargetType + 1];
            }
            UpdateEnabledModes();
        }

        // A copy is pasted onto teeth of a valid tooth number only (special teeth of a scan are not): the others are
        // filtered out of teeth and the message names them for the target (null: all are valid).
        private string FilterValidTeeth(ref IEnumerable<Tooth> teeth, CPTargetType targetType, bool showMessage)
        {
            List<Tooth> refused = teeth.Where(t => !ToothSorter.VALID_TOOTH_NUMBER(t.ToothNumber)).ToList();
            if (refused.Count == 0)
            {
                return null;
            }
            teeth = teeth.Except(refused).ToList();
            string message = ConfigBase.Translation.StringFormat("CopyAndPasteToothProcessor.TargetNotPossibleForTeeth", targetType.Name, string.Join(", ", refused.Select(t => t.ToothNumber)));
            if (showMessage)
            {
                DentalGUIHelper.SolverenNotification.Show(message, "CopyAndPasteToothProcessor.TargetError", MessageBoxImage.Hand, true);
            }
            return message;
        }

        // The copy's teeth must be valid for the target; a mirrored copy (mode 1) goes to the other side of the jaw, the
        // opposed quadrant of the tooth it was cut from.
        private bool ToothNumberAllowedForMode(List<Tooth> teeth, CPTargetType targetType, int modeType)
        {
            IEnumerable<Tooth> validTeeth = teeth;
            if (!string.IsNullOrWhiteSpace(FilterValidTeeth(ref validTeeth, targetType, false)))
            {
                return false;
            }
            Tooth source = m_processor.SourceScandata?.Tooth;
            if (modeType != 1 || source == null || !ToothSorter.VALID_TOOTH_NUMBER(source.ToothNumber))
            {
                return true;
            }
            int opposedQuadrant = source.Quadrant % 2 == 1 ? source.Quadrant + 1 : source.Quadrant - 1;
            return teeth.All(t => t.Quadrant == opposedQuadrant);
        }

        private bool IsPartToPrepareWithFullOpacity(ToothPart part) => m_processor.GetSourceInputParts().Contains(part.PartType);

        private void InitializeUndoRedoControls()
        {
            if (m_processor.UndoRedoControlInformation == null)
            {
                m_processor.UndoRedoControlInformation = new UndoRedoControlInformation();
            }
            RaisePropertyChanged(nameof(UndoRedoControlInformation));
        }

        private void InitializeToothSelectionControl()
        {
            _toothSelectionInitialized = true;
        }

        // In the wizard of the pre-operative planning the current tooth is copied at once: a click (errors silent) at the
        // tooth's stored segmentation centre on the first source part holding one; the copy stays on that tooth.
        private async Task PrepareAutoPreopIfPossible()
        {
            Tooth tooth = CurrentTooth;
            if (!IsInsideWizard || !ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode || tooth == null || m_processor.SegmentedTooth != null)
            {
                return;
            }
            foreach (ToothPart part in GetJaw().AllPartsOfTypes(m_processor.GetSourceInputParts()))
            {
                Vec3? center = part.GetMeshData_Point("ToothSegmentationCenter_" + tooth.ToothNumber, true);
                if (center == null)
                {
                    continue;
                }
                var click = new ViewerMouseEventArgs(new ObjectPartInfo(part, true, center.Value), new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0));
                try
                {
                    if (await mouseUp(click, true) == MouseUpResult.CreatedNewCopy && MouseFollow)
                    {
                        DisableMouseFollow(false);
                        SetToothNumber(tooth.ToothNumber);
                    }
                }
                catch (UserBreakException)
                {
                }
                return;
            }
        }

        // The segment of the last copy: the stored weights and the pasted tooth from the source scan.
        private bool CorrectSegmentation()
        {
            m_processor.StoreWeightToFeatureLabel();
            return m_processor.CopyAndPaste(m_processor.SourceScandata, RawMode) != null ||
                (SelectedTargetType.TargetType == ToothPartType.VirtualExtracted && ExtractionModeSelected);
        }

        private void RegisterClickEvents()
        {
            if (_clickEventsRegistered)
            {
                return;
            }
            GetScene().OnMouseUpObject += OnMouseUpObject;
            _clickEventsRegistered = true;
            UpdateHints();
        }

        private async void OnMouseUpObject(ViewerMouseEventArgs args)
        {
            try
            {
                _ = await mouseUp(args);
            }
            catch (UserBreakException)
            {
            }
        }

        // The host starts the control through PrepareControlActionAsync.
        public override Task PrepareControlActionAsync() => PrepareForStartProcessor();

        // Accept keeps the copies: the current segment is finalized and the scene gets back the flags saved at the start.
        public override bool Accept()
        {
            m_processor?.FinalizeCurrentSegment();
            EndStep();
            return true;
        }

        // Reject drops the copies made in this step.
        public override bool Reject()
        {
            DisableMouseFollow(true);
            m_processor?.Clear();
            EndStep();
            return true;
        }

        private void EndStep()
        {
            if (_clickEventsRegistered && GetScene() != null)
            {
                GetScene().OnMouseUpObject -= OnMouseUpObject;
                _clickEventsRegistered = false;
            }
            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
        }

        // Undoes the last copy.
        private void undoClickButton_Click(object sender, RoutedEventArgs e)
        {
            UndoRedoControlInformation?.Undo();
            UndoEnabled = false;
            UpdateEnabledModes();
        }

        // A double-click drops the copy that follows the mouse where it is, numbered by the tooth under the cursor.
        private void mouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left || !MouseFollow || PopupIsOpen)
            {
                return;
            }
            AdditionalClickMode = false;
            DisableMouseFollow(false);
            if (m_processor.SegmentedTooth.Tooth == null || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
            {
                SetToothNumber(FindTargetToothNumber(null, GetScene().ObjectsUnderCursor));
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
        }

        // Registered while Ctrl-clicks add teeth to the copy: releasing Ctrl ends that, and the copy follows the mouse.
        private void CopyAndPasteToothProcessorControl_OnViewerKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (AdditionalClickMode && e.KeyCode == System.Windows.Forms.Keys.ControlKey)
            {
                AdditionalClickMode = false;
            }
        }

        private void LoadSingleToothmodelProcessorNewControl_OnTouchScreenInput(object sender, EventArgs e)
        {
            TouchScreenWasUsed = true;
        }
    }
}
