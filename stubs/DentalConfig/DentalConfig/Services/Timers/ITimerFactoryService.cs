// Stand-in for the CAD host's DentalConfig.Services.Timers.ITimerFactoryService.
namespace DentalConfig.Services.Timers;

public interface ITimerFactoryService
{
}
