using System;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// Carries the text describing which teeth are selected in the articulator.
    /// </summary>
    public class ArticulatorToothSelectionChangedEventArgs : EventArgs
    {
        public ArticulatorToothSelectionChangedEventArgs(string message)
        {
            SelectedTeethMessage = message;
        }

        public string SelectedTeethMessage { get; private set; }
    }
}
