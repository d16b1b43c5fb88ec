// Stand-in for CoreWCF's named pipe binding (CoreWCF.NetNamedPipeBinding).
namespace CoreWCF
{
    public class NetNamedPipeBinding : Channels.Binding
    {
        public TransferMode TransferMode { get; set; }

        public override string Scheme => "net.pipe";
    }
}
