// Stand-in for the CAD host's DentalConfig.IUserControlRegistrationObserver, a control the host asks to accept its step.
namespace DentalConfig
{
    public interface IUserControlRegistrationObserver
    {
        Task<bool> AcceptAsync();
    }
}
