// Stand-in for the CAD host's DentalHelperLib.INotificationOverViewerViewModelBar: the notification bar shown over the 3D viewer.
namespace DentalHelperLib
{
    public interface INotificationOverViewerViewModelBar
    {
        public enum NotificationOverViewerSeverity
        {
            Info,
        }
    }
}
