// Stand-in for the CAD host's notification popups (DentalGUIHelper.SolverenNotification): keeps the shown texts in memory.
using System.Windows;
using DentalConfig;

namespace DentalGUIHelper
{
    public static class SolverenNotification
    {
        public static List<string> Shown { get; } = new List<string>();

        public static void Show(string text, string caption, MessageBoxImage image, bool isError, List<SolverenNotificationAction> actions)
        {
            lock (Shown)
                Shown.Add(caption == null ? text : caption + ": " + text);
        }

        public static void Show(string textOrKeyword) => Show(textOrKeyword, null);

        public static void Show(string textOrKeyword, bool autoHide)
        {
            Show(textOrKeyword, null, MessageBoxImage.Information, autoHide);
        }

        public static void Show(string textOrKeyword, string titleKeyword, bool autoHide) => Show(textOrKeyword, titleKeyword, MessageBoxImage.Information, autoHide);

        // Returns the entry shown, which Hide takes back.
        public static string Show(string textOrKeyword, string titleKeyword, MessageBoxImage image = MessageBoxImage.Information, bool autoHide = false)
        {
            string text = ConfigBase.Translation[textOrKeyword];
            string entry = titleKeyword == null ? text : ConfigBase.Translation[titleKeyword] + ": " + text;
            lock (Shown)
                Shown.Add(entry);
            return entry;
        }

        // Hides the notification Show showed with this text and title.
        public static void Hide(string textOrKeyword, string titleKeyword)
        {
            string text = ConfigBase.Translation[textOrKeyword];
            lock (Shown)
                Shown.Remove(titleKeyword == null ? text : ConfigBase.Translation[titleKeyword] + ": " + text);
        }

        // The form that hides the notification once the changes it tells of are done; the same text is shown.
        public static void Show(string textOrKeyword, string titleKeyword, MessageBoxImage image, bool? autoHideNotificationWhenChangesFinished)
            => Show(textOrKeyword, titleKeyword, image, autoHideNotificationWhenChangesFinished == true);

        // The compact form shows the same text.
        public static void Show(string textOrKeyword, string titleKeyword, MessageBoxImage image, bool compactMode, bool autoHide = false)
            => Show(textOrKeyword, titleKeyword, image, autoHide);

        /// <summary>A notification with an icon and action buttons; the id names it for the host's settings.</summary>
        public static void Show(string text, string title, System.Windows.Media.ImageSource icon, bool isCloseButtonVisible = true, bool reducedDuration = false)
            => Show(text, title, icon, !isCloseButtonVisible || reducedDuration, null, null);

        public static void Show(string text, string title, System.Windows.Media.ImageSource icon, bool autoHide, string notificationId, List<SolverenNotificationAction> actions)
        {
            lock (Shown)
                Shown.Add(title + ": " + text);
        }

        /// <summary>A notification with action buttons; the id names it for the host's settings.</summary>
        public static void Show(string text, string title, string notificationId, bool autoHide, List<SolverenNotificationAction> actions = null)
        {
            lock (Shown)
                Shown.Add(title + ": " + text);
        }

        // The forms that name the document window the notification belongs to; the same text is shown.
        public static void Show(string message, string title, bool onlyForCurrentDocumentWindow, string notificationId = null)
            => Show(message, title, MessageBoxImage.Information, false);

        public static void Show(string message, string title, MessageBoxImage messageBoxImage, bool onlyForCurrentDocumentWindow, string notificationId = null)
            => Show(message, title, messageBoxImage, false);

        private static readonly HashSet<string> consolidatedIds = new HashSet<string>();

        // When notifications with the same id are joined into one.
        public enum ConsolidationMode
        {
            UserRequest,
            ReplaceExistingNotification,
            UpdateLastMessage,
            LastMessageHuman,
        }

        // Shows the notification; one with the same id already shown is not shown again.
        // The form that joins the notifications of one message id (as the user would).
        public static void ShowOrConsolidate(string text, string caption, MessageBoxImage image, string messageGuid)
            => ShowOrConsolidate(text, caption, image, messageGuid, ConsolidationMode.UserRequest);

        public static void ShowOrConsolidate(string text, string caption, MessageBoxImage image, string consolidationId, ConsolidationMode mode)
        {
            if (!consolidatedIds.Add(consolidationId))
                return;
            Show(text, caption, image);
        }

        // The form that asks with buttons: the notification to show as a dialog.
        public static SolverenNotificationDialog Show(string text, string title, MessageBoxImage image, bool onlyForCurrentDocumentWindow, ButtonConstants buttons, string[] buttonTexts)
        {
            Shown.Add(text);
            return new SolverenNotificationDialog(text, title, buttonTexts);
        }
        // The form with an icon only.
        public static void Show(string text, string title, System.Windows.Media.ImageSource icon) => Show(text, title, icon, false, null, null);
    }
}
