/*
 * Defines the selectable mode and target-type entries for a WPF control that drives a tooth
 * copy-and-paste processor, and wires that control to the processor's state. When the asynchronous
 * calculation toggles, the control refreshes its hints, placement visibility, accept state and
 * modes. Mode radio buttons push mirror and extraction settings to the processor, its active
 * segment and the mouse-follow object. Two helpers run the paste, with or without explicit source
 * scan data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using DentalHelperLib;
using DentalGUIHelper;
using DentalProcessors;
using DentalData;
using DentalConfig;
using DentalBaseDotNet;
using System.Runtime.CompilerServices;
using MaterialDesignThemes.Wpf;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for CopyAndPasteToothProcessorControl.xaml
    /// </summary>
    public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
    {
        /// <summary>
        /// Bindable mode entry. Setting IsActive, IsEnabled or IsCurrentlyEnabled raises
        /// PropertyChanged every time, even when the value is unchanged. ImageKey, Name and
        /// ModeType do not notify.
        /// </summary>
        public class Mode : INotifyPropertyChanged
        {
            public string ImageKey { get; set; }
            public string Name { get; set; }

            private bool _IsActive;

            public bool IsActive
            {
                get { return _IsActive; }
                set
                {
                    _IsActive = value;
                    // Passes the name explicitly, while the other setters rely on
                    // CallerMemberName; both raise the same property name.
                    RaisePropertyChanged("IsActive");
                }
            }

            private bool _IsEnabled = true;

            public bool IsEnabled
            {
                get { return _IsEnabled; }
                set
                {
                    _IsEnabled = value;
                    RaisePropertyChanged();
                }
            }

            private bool _IsCurrentlyEnabled = true;

            public bool IsCurrentlyEnabled
            {
                get { return _IsCurrentlyEnabled; }
                set
                {
                    _IsCurrentlyEnabled = value;
                    RaisePropertyChanged();
                }
            }

            public int ModeType { get; set; }

            public override string ToString()
            {
                return this.Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged([CallerMemberName] string pname = null)
            {
                // With no subscribers, nothing is raised.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(pname));
            }
        }

        /// <summary>
        /// Plain target entry with no change notification, so bindings will not see later edits to
        /// its properties.
        /// </summary>
        public class CPTargetType
        {
            public string Name { get; set; }
            public bool IsEnabled { get; set; }
            public bool IsCurrentlyEnabled { get; set; }
            public ToothPartType TargetType { get; set; }

            public override string ToString()
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Receives the toggled state of the asynchronous calculation; enabled means it is no
        /// longer running.
        /// </summary>
        private void atz(object sender, AsyncAwaitHelper.AsyncToggledEventArgs args)
        {
            bool enabled = !args.IsRunning;

            if (enabled)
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
            // Accept stays disabled while a calculation runs or while MouseFollow is on.
            AcceptEnabled = enabled && !MouseFollow;

            UpdateModes();
        }

        private async void RadioButtonMode_Checked(object sender, RoutedEventArgs e)
        {
            // not initialized?
            var rbutton = sender as RadioButton;
            // Ignores events that do not come from a RadioButton or that arrive before the
            // processor is set.
            if (rbutton == null || m_processor == null)
                return;

            UpdateHints();

            m_processor.PasteMode = MirrorModeActive ? CopyAndPasteToothProcessor.PasteModeType.Mirror : CopyAndPasteToothProcessor.PasteModeType.Default;

            var segment = m_processor.ActiveSegment;

            segment.ExtractionModeActive = ExtractionModeSelected;

            // The mirror flag goes to the mouse-follow object only when the extraction mode did
            // not change.
            if (mouseFollowObject != null && !ExtractionModeChanged)
            {
                mouseFollowObject.MirrorMode = MirrorModeActive;
            }


            try
            {
                if (ExtractionModeChanged)
                    await UpdateExtractionMode();

                // If UpdateExtractionMode throws UserBreakException, this line is skipped and
                // _ActiveMode keeps the previous mode.
                _ActiveMode = SelectedMode;
            }
            catch (UserBreakException)
            {
            }
        }

        /// <summary>
        /// Stores the modified teeth weight before pasting from the source scan data. The method
        /// counts as success on a non-null result, or when the target is an unknown tooth and
        /// extraction is selected.
        /// </summary>
        bool auh()
        {
            // set modified teeth weight
            m_processor.StoreWeightToFeatureLabel();

            return m_processor.CopyAndPaste(m_processor.SourceScandata, RawMode) != null ||
                (SelectedTargetType.TargetType == DentalData.ToothPartType.UnknownTooth && ExtractionModeSelected);
        }

        /// <summary>
        /// Same success rule as auh, but it pastes without passing source scan data and without
        /// storing the weight first.
        /// </summary>
        bool aum()
        {
            return m_processor.CopyAndPaste(RawMode) != null ||
                (SelectedTargetType.TargetType == DentalData.ToothPartType.UnknownTooth && ExtractionModeSelected);
        }
    }
}
