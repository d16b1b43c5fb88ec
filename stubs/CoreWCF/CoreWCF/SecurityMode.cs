// Stand-in for CoreWCF's security mode (CoreWCF.SecurityMode).
namespace CoreWCF
{
    public enum SecurityMode
    {
        None,
        Transport,
        Message,
        TransportWithMessageCredential,
    }
}
