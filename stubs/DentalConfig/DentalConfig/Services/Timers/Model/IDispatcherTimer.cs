// Stand-in for the CAD host's DentalConfig.Services.Timers.Model.IDispatcherTimer.
namespace DentalConfig.Services.Timers.Model;

public interface IDispatcherTimer
{
}
