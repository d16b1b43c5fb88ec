// Stand-in for CoreWCF's binding base class (CoreWCF.Channels.Binding).
namespace CoreWCF.Channels
{
    public abstract class Binding
    {
        public string Name { get; set; }

        /// <summary>
        /// Negative timeouts pass here; CoreWCF throws.
        /// </summary>
        public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan OpenTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public abstract string Scheme { get; }

        public int MaxBufferSize { get; set; } = 65536;

        public long MaxBufferPoolSize { get; set; } = 524288;

        public long MaxReceivedMessageSize { get; set; } = 65536;

        public System.Xml.XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new();
    }
}
