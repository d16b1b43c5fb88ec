// Stand-in for the CAD host's user notification (DentalConfig.SolverenNotification): shown notifications are kept in Shown.
using System.Collections.Concurrent;

namespace DentalConfig
{
    public static class SolverenNotification
    {
        public record Notification(string Message, string Title, string NotificationId, IReadOnlyList<SolverenNotificationAction> Actions);

        public static ConcurrentQueue<Notification> Shown { get; } = new ConcurrentQueue<Notification>();

        public static void Show(string message, string title, string notificationId, bool closable, List<SolverenNotificationAction> actions = null) =>
            Shown.Enqueue(new Notification(message, title, notificationId, actions ?? []));

        public static void Show(string message, string title, System.Windows.MessageBoxImage image, bool closable, List<SolverenNotificationAction> actions = null) =>
            Shown.Enqueue(new Notification(message, title, image.ToString(), actions ?? []));
    }
}
