// Stand-in for the CAD host's DentalConfig.IUserControlRegistrationObserver, a control the host asks to accept its step.
namespace DentalConfig
{
    public interface IUserControlRegistrationObserver
    {
        Task<bool> AcceptAsync();

        // Key presses the host passes on for debugging; ignored unless the control handles them.
        void DebugHandle_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
    }
}
