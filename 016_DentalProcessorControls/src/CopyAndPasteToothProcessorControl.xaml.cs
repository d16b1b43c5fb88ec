/*
 * Runs the copy-and-paste tooth step of a WPF processor control. Two async entry points prepare
 * the processor, run its CopyAndPaste work through AsyncAwaitHelper.callFuncAsync, then either
 * show an error or enable undo and move to the automatic tab. Both entry points reset the
 * segmentation-painting change flags before calculating. The toggled handler reacts whenever that
 * background work starts or stops, refreshing hints, placement visibility, the accept state and
 * the enabled modes. The nested Mode and CPTargetType classes hold the named entries the UI lists,
 * shown through ToString as their Name.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;
using Welnodor.WebPortalClient;
using GalaSoft.MvvmLight;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
    {
        private void callAsync_AsyncToggled(object sender, AsyncAwaitHelper.AsyncToggledEventArgs args)
        {
            // switchToTrue is true once the background call has stopped, so accepting is only
            // offered when nothing is calculating.
            bool switchToTrue = !args.IsRunning;
            if (switchToTrue == true)
            {
                UpdateHints();
                RaisePropertyChanged("CorrectPlacementVisible");
            }
            else
            {
                UpdateHints();
                RaisePropertyChanged("CorrectPlacementVisible");
            }
            RaisePropertyChanged("IsCalculationNotRunning");
            // Accept stays disabled while MouseFollow is on, even after the calculation ends;
            // UpdateEnabledModes runs afterwards so modes see the new state.
            AcceptEnabled = switchToTrue && !MouseFollow;
            UpdateEnabledModes();
        }

        /// <summary>
        /// A selectable mode whose IsActive, IsEnabled and IsCurrentlyEnabled setters raise
        /// PropertyChanged on every assignment, even when the value is unchanged, so bound views
        /// refresh.
        /// </summary>
        public class Mode : INotifyPropertyChanged
        {
            public string ImageKey { get; set; }
            public string Name { get; set; }
            private bool _IsActive;
            public bool IsActive
            {
                get => _IsActive;
                set
                {
                    _IsActive = value;
                    RaisePropertyChanged("IsActive");
                }
            }
            /// <summary>
            /// Both enable flags start true, so a new mode is usable until something turns it off.
            /// </summary>
            private bool _IsEnabled = true;
            public bool IsEnabled
            {
                get => _IsEnabled;
                set
                {
                    _IsEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
            private bool _IsCurrentlyEnabled = true;
            public bool IsCurrentlyEnabled
            {
                get => _IsCurrentlyEnabled;
                set
                {
                    _IsCurrentlyEnabled = value;
                    RaisePropertyChanged("IsCurrentlyEnabled");
                }
            }
            public int ModeType { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged([CallerMemberName] string pname = null)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                handler?.Invoke(this, new PropertyChangedEventArgs(pname));
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Unlike Mode, this class raises no change notifications, so edits to its properties after
        /// binding are not pushed to the view.
        /// </summary>
        public class CPTargetType
        {
            public string Name { get; set; }
            public bool IsEnabled { get; set; }
            public bool IsCurrentlyEnabled { get; set; }
            public ToothPartType TargetType { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        public async Task<bool> StartSettings()
        {
            // Without a processor nothing is started and the caller gets false.
            if (m_processor is null)
                return false;
            // The margin is cleared when the settings flag is set or the keep-margin box is
            // explicitly unchecked; an indeterminate (null) box keeps it.
            if (DentalData.Config.ApplicationSettings.CopyAndPasteNoMarginTab ||
                chkKeepMargin.IsChecked == false)
                m_processor.ClearMargin();
            // IsSegmented is set before the background work and is set back to false if it fails.
            m_processor.IsSegmented = true;
            segmentationPaintingChanged = false;
            segmentationPaintingChangedSinceLastBackup = false;

            bool succeeded = await AsyncAwaitHelper.callFuncAsync(() =>
            {
                m_processor.StoreWeightToFeatureLabel();
                // Success means CopyAndPaste returned a result, or, with a null result, the target
                // is VirtualExtracted and extraction mode is selected.
                return (m_processor.CopyAndPaste(m_processor.SourceScandata, RawMode) != null) ||
                        (SelectedTargetType.TargetType == ToothPartType.VirtualExtracted && ExtractionModeSelected);
            });

            if (succeeded == false)
            {
                m_processor.IsSegmented = false;
                DentalConfig.SolverenMessageBox.Show(m_processor.CreateSegmentError, DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.SourceError"],
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                UndoEnabled = true;
                SwitchToTab(tabAuto);
            }
            return succeeded;
        }

        public async Task<bool> StartSegmentationCorrection()
        {
            // The margin needs more than three control points, so three points return false and
            // four proceed.
            if (m_processor is null || m_processor.SegmentMargin.ControlPoints.Count <= 3)
                return false;

            // Unless the user keeps the correction, it is cleared; if kept, weights are stored to
            // feature labels first.
            if (chkKeepCorrection.IsChecked == false)
            {
                m_processor.ClearCorrection();
            }
            else
            {
                m_processor.StoreWeightToFeatureLabel();
            }
           
            // The margin spline is closed and locked against editing during the calculation.
            m_processor.SegmentMargin.ClosedSpline = true;
            m_processor.SegmentMargin.IsActive = false;

            segmentationPaintingChanged = false;
            segmentationPaintingChangedSinceLastBackup = false;

            bool succeeded = await AsyncAwaitHelper.callFuncAsync(() =>
            { return (m_processor.CopyAndPaste(RawMode) != null) || (SelectedTargetType.TargetType == ToothPartType.VirtualExtracted && ExtractionModeSelected); });

            if (succeeded == false)
            {
                DentalConfig.SolverenMessageBox.Show(m_processor.CreateSegmentError, DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.SourceError"],
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // On failure the margin is made editable again so the user can adjust it and
                // retry.
                m_processor.SegmentMargin.IsActive = true;
            }
            else
            {
                UndoEnabled = true;
                // The render effect is reapplied so the newly computed segmented tooth shows it.
                m_processor.SegmentedTooth.ReapplyRenderEffect();
                SwitchToTab(tabAuto);
            }
            return succeeded;
        }
    }
}
