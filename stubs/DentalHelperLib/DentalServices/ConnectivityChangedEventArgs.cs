// Stand-in for the CAD host's DentalServices.ConnectivityChangedEventArgs: whether the cloud backend is now reachable.
namespace DentalServices;

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(bool isOnline) => IsOnline = isOnline;

    public bool IsOnline { get; }
}
