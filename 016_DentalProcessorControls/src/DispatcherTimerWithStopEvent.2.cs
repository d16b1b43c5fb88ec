/*
 * Extends the WPF DispatcherTimer so that calling Stop on this type halts the timer and then
 * notifies any subscribers through the OnStop event.
 */
using System;
using System.Collections.Generic;

namespace DentalProcessorControls
{
    public class DispatcherTimerWithStopEvent : System.Windows.Threading.DispatcherTimer
    {
        //Member Variables
        public delegate void EventHandler(object sender, EventArgs e);
        /// <summary>
        /// Holds the combined subscriber list; it stays null until the first handler is added.
        /// </summary>
        private EventHandler onStop;

        //Events
        public event EventHandler OnStop
        {
            add
            {
                EventHandler onStopEventHandler;
                EventHandler newEventHandler;
                do
                {
                    // Lock-free update: take a snapshot, build the combined delegate, and store it
                    // only if the field still equals the snapshot, retrying otherwise.
                    onStopEventHandler = this.onStop;
                    newEventHandler = (EventHandler)System.Delegate.Combine(onStopEventHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onStop, newEventHandler, onStopEventHandler) !=
                       onStopEventHandler);
            }
            remove
            {
                EventHandler onStopEventHandler;
                EventHandler newEventHandler;
                do
                {
                    onStopEventHandler = this.onStop;
                    // Delegate.Remove yields null once the last handler is removed, so the field
                    // returns to null.
                    newEventHandler = (EventHandler)Delegate.Remove(onStopEventHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onStop, newEventHandler, onStopEventHandler) !=
                       onStopEventHandler);
            }
        }

        //Methods
        public void Stop()
        {
            // The timer is stopped before handlers run.
            base.Stop();
            // Raising the event with no subscribers would throw, since the field is then null.
            if (this.onStop != null)
            {
                onStop(this, new EventArgs());
            }
        }
    }
}
