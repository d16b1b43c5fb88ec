// Stand-in for the CAD host's DentalConfig.Services.Timers.ITimerFactoryService.
using DentalConfig.Services.Timers.Model;

namespace DentalConfig.Services.Timers;

public interface ITimerFactoryService
{
    IDispatcherTimer CreateDispatcherTimer();
    System.Threading.ITimer CreateTimer(System.Threading.TimerCallback callback, object state, int dueTime, int period);
}
