// Stand-in for the CAD host's user notification that is also reported to the online portals (DentalConfig.SolverenNotificationWithRelationToOnlinePortals): shown notifications are kept in Shown.
using System.Collections.Concurrent;
using System.Windows;

namespace DentalConfig
{
    public static class SolverenNotificationWithRelationToOnlinePortals
    {
        public record Notification(string Message, string Title, MessageBoxImage Image, string NotificationId, Exception Exception, IReadOnlyList<SolverenNotificationAction> Actions);

        public static ConcurrentQueue<Notification> Shown { get; } = new ConcurrentQueue<Notification>();

        public static void Show(string message, string title, MessageBoxImage image, bool persistent, string source,
            Exception exception = null, string helpLink = null, string details = null, List<SolverenNotificationAction> actions = null)
        {
            Shown.Enqueue(new Notification(message, title, image, source, exception, actions ?? []));
        }

        // The compact form, with the reason of the request as its source.
        public static void Show(string message, string title, MessageBoxImage image, bool compactMode, string reason)
            => Show(message, title, image, compactMode, reason, null);

        // Returns whether a notification was shown for the failure (always, here).
        public static bool ShowForDentalServiceRelatedTaskException(Exception exception, string message, string title, string reason)
        {
            Show(message, title, MessageBoxImage.Error, false, reason, exception);
            return true;
        }

        // The full form: with a source, help link, details, actions and the portal relation of the message.
        public static void Show(string message, string title, MessageBoxImage image, bool persistent, string source, Exception exception, string helpLink, string details,
            List<SolverenNotificationAction> actions, string operationId, bool compactMode, string relationToOnlinePortals)
            => Show(message, title, image, persistent, source, exception, helpLink, details, actions);

        // With an own title for the failure; null keeps the given one.
        public static bool ShowForDentalServiceRelatedTaskException(Exception exception, string message, string title, string reason, string optionalTitle)
            => ShowForDentalServiceRelatedTaskException(exception, message, optionalTitle ?? title, reason);

        // With the online operation the failure relates to (ISolverenNotificationManager.RelationToSolverenPortals) and the
        // reason of the request.
        public static bool ShowForDentalServiceRelatedTaskException(Exception exception, string relationToOnlinePortals, string title, string message, string reason, object requestReason = null)
            => ShowForDentalServiceRelatedTaskException(exception, message, title, reason);
    }
}
