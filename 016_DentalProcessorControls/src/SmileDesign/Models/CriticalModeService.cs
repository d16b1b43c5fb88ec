using DentalProcessorControls.SmileDesign.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// Service that manages critical mode state for photo processing
    /// </summary>
    public class CriticalModeService : ViewModelBase, System.IDisposable
    {
        /// <summary>
        /// Nested enters and leaves are counted. Critical mode lasts until every Enter has had a
        /// matching Leave.
        /// </summary>
        private int _criticalModeCounter = 0;

        /// <summary>
        /// Gets a value indicating whether the application is in critical mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is critical mode; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// When true, the application is processing critical operations (e.g., computing new offsets for downloaded photos)
        /// and certain UI interactions (like locked teeth in smile library) should be blocked.
        /// </remarks>
        public bool IsCriticalMode => _criticalModeCounter > 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="CriticalModeService"/> class.
        /// </summary>
        /// <remarks>
        /// Registers message handlers for EnterCriticalModeMessage and LeaveCriticalModeMessage.
        /// </remarks>
        public CriticalModeService()
        {
            // Messages are registered with this service as the recipient, so Dispose can remove
            // both handlers at once.
            Messenger.Default.Register<EnterCriticalModeMessage>(
                this,
                msg =>
                {
                    EnterCriticalMode(msg);
                });
            Messenger.Default.Register<LeaveCriticalModeMessage>(
                this,
                msg =>
                {
                    LeaveCriticalMode(msg);
                });
        }

        private void EnterCriticalMode(EnterCriticalModeMessage msg)
        {
            _criticalModeCounter++;

            // Notify about property change
            if (_criticalModeCounter > 0)
                this.RaisePropertyChanged(nameof(IsCriticalMode));
        }

        private void LeaveCriticalMode(LeaveCriticalModeMessage msg)
        {
            // There is no lower bound. An unmatched Leave takes the counter below zero.
            _criticalModeCounter--;

            // Notifies only when the last open critical section ends.
            if (_criticalModeCounter == 0)
                this.RaisePropertyChanged(nameof(IsCriticalMode));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
