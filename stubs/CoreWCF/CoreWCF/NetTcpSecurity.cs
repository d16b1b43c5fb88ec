// Stand-in for CoreWCF's net.tcp security settings (CoreWCF.NetTcpSecurity).
namespace CoreWCF
{
    public class NetTcpSecurity
    {
        public SecurityMode Mode { get; set; } = SecurityMode.Transport;
    }
}
