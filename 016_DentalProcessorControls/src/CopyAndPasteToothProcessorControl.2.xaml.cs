using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalProcessorControls.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for CopyAndPasteToothProcessorControl.xaml
    /// </summary>
    public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
    {
        #region Types and Enums
        public enum ModesType { COPY, MIRROR, EXTRACT };

        public enum TargetTypesEnum
        {
            NONE,
            SITU,
            LIBRARYMODEL,
            WAXUP
        }

        //Result from Util function
        public enum MouseUpResult
        {
            //***Success***
            CreatedNewCopy,
            KeptAlreadyExisting,
            ReplacedAlreadyExisting,

            //***Errors***
            InvalidInputState,
            CopyFailed,
            AddedToothNrToCopy
        }
        #endregion

        /// <summary>
        /// Runs the extraction if needed, then sets the target tooth number and either finalizes
        /// the segment or returns to picking.
        /// </summary>
        private async Task applyButton_Click()
        {
            // Disable Save button if this is to late to clear collision status, even if btn is disable, the enter key (In previous version) calls it
            if (!this.CorrectPlacementInfoBoxViewModel.IsApplyBtnEnabled)
                return;

            // The hourglass stays until the method returns, including across the awaited
            // extraction.
            using var holder = new HourGlassHolder();

            var segment = m_processor.ActiveSegment;

            // Reinitializing must come before the target mode is reset, because the selectable
            // modes may have changed.
            if (ExtractionModeChanged)
            {
                //Modes might have been disabled, so update the view
                InitializeToothSelectionControl();

                SetTargetModeFromApplicationSetting(false);
                m_processor.UnfinalizeCurrentSegment(); // Should move segment to calculate extraction part
            }

            //As extraction mode can be assigned a value when a tooth number is assigned, but without a tooth number it should be none
            if (!ExtractionModeSelected && SelectedTargetType.TargetType == TargetTypesEnum.NONE)
            {
                // An extraction is undone only when extraction mode is off but the tooth is still
                // extracted.
                if (!segment.ExtractionModeActive && segment.IsExtracted)
                {
                    segment.UndoExtraction();
                }

                undoClickButton_Click(this, new RoutedEventArgs());
                SetTargetModeFromApplicationSetting(false);

                return;
            }

            RaisePropertyChanged("ToothNumberDescription");
            RaisePropertyChanged("ToothNumberAvailable");

            if (segment.ExtractionModeActive && (segment.IsExtracted == false) && segment.SourceScan != null && segment.SegmentedTooth != null)
            {
                // Reset the offset values - so that ExtractionCore.DetermineExtractedStuff have good state (not trying to match old position and new mouse position
                mouseFollowObject.Reset(true);

                DisableMouseFollow(false);
                // The running flag is held until the method returns, so it spans the awaited
                // extraction and everything after it.
                using var TemporarySetRunning = AsyncAwaitHelper.CreateTemporarySetRunning();
                await AsyncAwaitHelper.callFuncAsync(delegate
                {
                    segment.ExtractTooth();
                });
            }
            else
            {
                // When extraction mode is off but the tooth is still extracted, the extraction is
                // undone here.
                if (!segment.ExtractionModeActive && segment.IsExtracted)
                    segment.UndoExtraction();
            }

            UpdateEnabledModes();
            UpdateModes();

            if (ExtractionModeSelected)
            {
                DisableMouseFollow(false);

                if (SelectedTargetType.TargetType != TargetTypesEnum.NONE)
                {
                    if (m_processor.SegmentedTooth != null && (m_processor.SegmentedTooth.Tooth==null ||
                        !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber)))
                    {
                        // Stays -1 when there is no active segment, which also leads to undoing
                        // the pick.
                        int toothNumber = -1;

                        //Need to do main extraction to cut away axis mode so that this is not part of nearest neighbor calculation
                        if (m_processor.ActiveSegment != null)
                        {
                            toothNumber = FindTargetToothNumber(m_processor.ActiveSegment.SourceScan, m_processor.ObjectsUnderMouseOnClick);

                            if (toothNumber >= 0)
                                SetToothNumber(toothNumber);
                        }

                        // A result of -1 means no target tooth was found; picking is undone unless
                        // the popup is open, so the popup's state is not discarded.
                        if (toothNumber == -1 && PopupIsOpen == false)
                        {
                            undoClickButton_Click(this, new RoutedEventArgs());
                        }
                    }
                }
            }
            else
            {
                if (m_processor.SegmentedTooth != null)
                {
                    if (m_processor.SegmentedTooth.Tooth == null || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
                        EnableMouseFollow();
                }

                // Disable ChangeAxis
                if (ChangeAxisActive == true)
                    ChangeAxisActive = false;
            }

            // Finalizing is skipped when the extraction mode changed, so a segment unfinalized
            // above stays open; it also needs a valid tooth number, otherwise picking continues.
            if (!ExtractionModeChanged && m_processor.SegmentedTooth != null && m_processor.SegmentedTooth.Tooth != null && ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
            {
                m_processor.FinalizeCurrentSegment();
            }

            RaiseChangePonticOrGingivaPropertiesChanged();
        }
    }
}
