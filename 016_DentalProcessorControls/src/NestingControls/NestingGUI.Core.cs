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
        /// The processor control asks whether the nesting screen may close with its work kept; nothing here holds it back.
        /// </summary>
        public bool Accept()
        {
            return true;
        }

        /// <summary>
        /// The processor control asks whether the nesting screen may close without keeping its work; nothing here holds it back.
        /// </summary>
        public bool Reject(bool dontSaveData)
        {
            return true;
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
