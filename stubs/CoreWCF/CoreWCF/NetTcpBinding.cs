// Stand-in for CoreWCF's net.tcp binding (CoreWCF.NetTcpBinding).
namespace CoreWCF
{
    public class NetTcpBinding : Channels.Binding
    {
        public NetTcpSecurity Security { get; set; } = new();

        public override string Scheme => "net.tcp";
    }
}
