// Stand-in for the named pipe client binding (System.ServiceModel.NetNamedPipeBinding): its settings and binary encoding; no named pipe transport.
using System.ServiceModel.Channels;
using System.Xml;

namespace System.ServiceModel
{
    public class NetNamedPipeBinding : Binding
    {
        public TransferMode TransferMode { get; set; }

        public int MaxBufferSize { get; set; } = 65536;

        public long MaxBufferPoolSize { get; set; } = 524288;

        public long MaxReceivedMessageSize { get; set; } = 65536;

        public XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new();

        public override string Scheme => "net.pipe";

        public override BindingElementCollection CreateBindingElements() =>
            new() { new BinaryMessageEncodingBindingElement { ReaderQuotas = ReaderQuotas } };
    }
}
