// Stand-in for the CAD host's notification action button (DentalConfig.SolverenNotificationAction).
using System.Windows.Input;

namespace DentalConfig
{
    public class SolverenNotificationAction
    {
        public SolverenNotificationAction(string text, ICommand command, bool closesNotification = true, bool relaunchDentalCADAfterAction = false)
        {
            Text = text;
            Command = command;
            ClosesNotification = closesNotification;
            RelaunchDentalCADAfterAction = relaunchDentalCADAfterAction;
        }

        public bool RelaunchDentalCADAfterAction { get; }

        public string Text { get; }

        public ICommand Command { get; }

        public bool ClosesNotification { get; }
    }
}
