// Stand-in for the CAD host's DentalConfig.Services.Timers.Model.IDispatcherTimer.
namespace DentalConfig.Services.Timers.Model;

public interface IDispatcherTimer
{
    TimeSpan Interval { get; set; }
    event EventHandler Tick;
    void Start();
    void Stop();
}
