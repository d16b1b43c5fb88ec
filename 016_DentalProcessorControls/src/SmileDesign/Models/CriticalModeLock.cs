using System;
using System.Collections.Generic;
using DentalProcessorControls.SmileDesign.Messaging;
using GalaSoft.MvvmLight.Messaging;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// Holds the smile design in critical mode while it lives: entering sends the enter message (with the please-wait
    /// display while loading and the controls to disable), disposing sends the leave message that undoes it.
    /// </summary>
    public class CriticalModeLock : IDisposable
    {
        private readonly EnterCriticalModeMessage _enterMessage;
        private bool _disposed;

        public CriticalModeLock(bool loading, IEnumerable<string> controlNamesToBeDisabled = null)
        {
            _enterMessage = new EnterCriticalModeMessage { DisplayPleaseWait = loading, ControlNamesToBeDisabled = controlNamesToBeDisabled };
            Messenger.Default.Send(_enterMessage);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Messenger.Default.Send(new LeaveCriticalModeMessage(_enterMessage));
        }
    }
}
