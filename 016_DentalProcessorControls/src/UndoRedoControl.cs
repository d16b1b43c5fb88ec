using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    // Undo and redo buttons over the undo/redo state of a processor control.
    public class UndoRedoControl : UserControl
    {
        public UndoRedoControl()
        {
            undo = new Button { Content = "Undo" };
            redo = new Button { Content = "Redo" };
            undo.Click += (s, e) => Run(true);
            redo.Click += (s, e) => Run(false);
            Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { undo, redo } };
        }

        private readonly Button undo;
        private readonly Button redo;

        public event UndoRedoControlBeforeEventHandler OnUndoRedoBefore;

        public event UndoRedoControlAfterEventHandler OnUndoRedoAfter;

        private UndoRedoControlInformation undoRedoControlInformation;

        public UndoRedoControlInformation UndoRedoControlInformation
        {
            get => undoRedoControlInformation;
            set
            {
                // Set to null, the information is disposed here only when the control that set it asked for that.
                if (value == null && AutoDisposeUndoRedoControlInformationIfSetToNull == true)
                    undoRedoControlInformation?.Dispose();
                undoRedoControlInformation = value;
            }
        }

        public bool? AutoDisposeUndoRedoControlInformationIfSetToNull { get; set; }

        // The information belongs to the control that set it and is disposed there; this only lets go of it.
        public void Dispose() => UndoRedoControlInformation = null;

        // The buttons are usable while there are parts whose backups they step through.
        public void EnableOrDisableButtonsDependingOnAvailableBackups()
        {
            bool available = UndoRedoControlInformation != null && UndoRedoControlInformation.Parts.Count > 0;
            undo.IsEnabled = available;
            redo.IsEnabled = available;
        }

        private void Run(bool isUndo)
        {
            bool cancel = false;
            OnUndoRedoBefore?.Invoke(isUndo, ref cancel);
            if (cancel || UndoRedoControlInformation == null)
                return;
            bool result = isUndo ? UndoRedoControlInformation.Undo() : UndoRedoControlInformation.Redo();
            OnUndoRedoAfter?.Invoke(isUndo, result);
        }
    }
}
