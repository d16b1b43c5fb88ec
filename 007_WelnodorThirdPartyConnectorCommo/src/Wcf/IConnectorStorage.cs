/*
 * Writes and reads local connector info and config in a directory. Writes are asynchronous with an
 * optional directory and log4net logger, and reads follow the Try pattern. WcfBindingType names
 * the two WCF transports.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using log4net;

namespace Welnodor.ThirdPartyConnector.Common.Wcf;

public enum WcfBindingType {
    NetTcp,
    NetNamedPipe
}

public interface IConnectorStorage  {
    
    Task WriteLocalConnectorInfoAsync(ThirdPartyConnectorInfo serviceInfo, string directory = null, ILog log = null);
    
    Task WriteLocalConnectorConfigAsync(ThirdPartyConnectorConfig config, string directory = null, ILog log = null);

    /// <summary>
    /// NotNullWhen(true) tells callers the out value is non-null only when the method returns true.
    /// </summary>
    bool TryReadLocalConnectorInfo(string directory, ILog log, [NotNullWhen(true)] out ThirdPartyConnectorInfo myBrivinorServiceInfo);
    bool TryReadLocalConnectorInfo(string directory, [NotNullWhen(true)] out ThirdPartyConnectorInfo myBrivinorServiceInfo);
    
    bool TryReadLocalConnectorConfig(string directory, ILog log, [NotNullWhen(true)] out ThirdPartyConnectorConfig config);

    public ThirdPartyConnectorConfig LoadOrCreateLocalConfig(string directory = null);
}
