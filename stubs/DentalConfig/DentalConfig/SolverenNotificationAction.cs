// Stand-in for the CAD host's notification action button (DentalConfig.SolverenNotificationAction).
using System.Windows.Input;

namespace DentalConfig
{
    public class SolverenNotificationAction
    {
        public SolverenNotificationAction(string text, ICommand command, bool closesNotification)
        {
            Text = text;
            Command = command;
            ClosesNotification = closesNotification;
        }

        public string Text { get; }

        public ICommand Command { get; }

        public bool ClosesNotification { get; }
    }
}
