// Stand-in for the CAD host's DentalNesting.DisconnectAfterMillingType: how a support is cut after milling.
namespace DentalNesting
{
    public enum DisconnectAfterMillingType
    {
        NoDisconnect,
        Disconnect,
    }
}
