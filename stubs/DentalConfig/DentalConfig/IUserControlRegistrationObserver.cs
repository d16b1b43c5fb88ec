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

        // A control that watches other controls' registration is told of each; none by default.
        void Update(object control, bool registeredElseUnregistered)
        {
        }

        List<Type> ObservableTypes => new List<Type>();
    }
}
