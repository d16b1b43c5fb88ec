/*
 * Extends the WPF dispatcher timer so that stopping it through this class raises OnStop right
 * after the timer halts.
 */
namespace DentalProcessorControls
{
    //https://stackoverflow.com/questions/2650837/wpf-dispatchertimer-wait-for-a-process-to-finish
    //https://stackoverflow.com/questions/23283040/does-a-dispatchertimer-stop-before-or-after-invoking-its-method
    public class DispatcherTimerWithStopEvent : System.Windows.Threading.DispatcherTimer
    {
        public delegate void EventHandler(object sender, System.EventArgs e);
        public event EventHandler OnStop;
        /// <summary>
        /// Because new hides rather than overrides, calling Stop through a plain DispatcherTimer
        /// reference stops the timer without raising OnStop.
        /// </summary>
        new public void Stop()
        {
            base.Stop();
            if (OnStop == null) return;
            OnStop(this, new System.EventArgs());
        }
    }
}
