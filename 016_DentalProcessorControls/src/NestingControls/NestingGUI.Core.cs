using System;
using System.ComponentModel;
using System.Windows;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The members of NestingGUI that its other rests call and that no rest declares.
    /// </summary>
    public partial class NestingGUI
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The processor control that shows this GUI, held weakly (_NestingProcessorControlRef); null when none.
        /// </summary>
        public NestingProcessorControl NestingProcessorControl
        {
            get { return _NestingProcessorControlRef?.Target as NestingProcessorControl; }
            set { _NestingProcessorControlRef = value == null ? null : new WeakReference(value); }
        }

        public bool VisualizeUndercutsByAngles
        {
            get { return _VisualizeUndercutsByAngles; }
            set
            {
                _VisualizeUndercutsByAngles = value;
                RaisePropertyChanged(nameof(VisualizeUndercutsByAngles));
            }
        }

        /// <summary>
        /// The container window is known once the control is loaded, so the title is updated then.
        /// </summary>
        private void NestingGUI_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMainWindowTitle();
        }

        /// <summary>
        /// The machine picked in the selector is taken as it is: the built rests hold nothing that depends on it.
        /// </summary>
        private void cncSelector_OnApplyMachine(CNCMachineSelector sender, MachineDescriptor desc, ref bool cancel)
        {
        }

        /// <summary>
        /// The nesting screen closes (or the Save button asks) with its work kept: a nesting with a blank is saved to the
        /// blank's file. False when it could not be saved, so the screen stays open.
        /// </summary>
        public bool Accept()
        {
            return m_Nesting?.MaterialBlock == null || SaveNesting(true, true, true);
        }

        /// <summary>
        /// The nesting screen closes without the accept: with dontSaveData the work is left as it is, else an unsaved
        /// nesting with a blank is saved first. False when that save failed, so the screen stays open.
        /// </summary>
        public bool Reject(bool dontSaveData)
        {
            return dontSaveData || NestingWasWrittenOrEmpty || m_Nesting.MaterialBlock == null || SaveNesting(true, true, true);
        }

        /// <summary>
        /// Frees the 3D viewer host the constructor made.
        /// </summary>
        public void Dispose()
        {
            viewerHost?.Dispose();
            viewerHost = null;
        }
    }
}
