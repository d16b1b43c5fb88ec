using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.Json.Serialization;
using System.Xml;
using static System.Runtime.InteropServices.OSPlatform;
using static System.Runtime.InteropServices.RuntimeInformation;

namespace Welnodor.ThirdPartyConnector.Common.Wcf;

public class ThirdPartyConnectorConfig
{
    public int NetTcpPort { get; set; }
    public WcfBindingType? DesiredBindingType { get; set; }
    public TimeSpan? SendTimeout { get; set; }

    /// <summary>
    /// Not persisted because it is derived from DesiredBindingType and the running platform.
    /// </summary>
    [JsonIgnore]
#pragma warning disable CA1416
    public WcfBindingType EffectiveBindingType => DesiredBindingType ?? DefaultServiceBindingType;
#pragma warning restore CA1416

    /// <summary>
    /// Windows defaults to named pipes, every other platform to TCP.
    /// </summary>
    public static WcfBindingType DefaultServiceBindingType =>
        IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)
            ? WcfBindingType.NetNamedPipe
            : WcfBindingType.NetTcp;

    public static EndpointAddress CreateRemoteAddress(
        string endpointName,
        ThirdPartyConnectorConfig config = null,
        ThirdPartyConnectorInfo info = null)
    {
        var serviceUri = CreateServiceAddress(
            endpointName,
            config,
            info);
        // The host is always localhost, and the DNS identity uses that host.
        return new EndpointAddress(serviceUri, new DnsEndpointIdentity(serviceUri.DnsSafeHost));
    }

    public static Binding CreateBinding(
        WcfServiceNamingConfiguration bindingNamingConfig,
        ThirdPartyConnectorConfig config = null,
        ThirdPartyConnectorInfo info = null)
    {
        var effectiveBindingType = GetEffectiveBindingType(config, info);
        var bindingName = GenerateBindingName(bindingNamingConfig, effectiveBindingType);
        // The array limit matches the 4 MiB message size.
        var quotas = new XmlDictionaryReaderQuotas
        {
            MaxArrayLength = 4 * 1024 * 1024
        };
        var sendTimeout = config?.SendTimeout ?? TimeSpan.FromSeconds(90);

        switch (effectiveBindingType)
        {
            case WcfBindingType.NetTcp:
                return new NetTcpBinding
                {
                    Name = bindingName,
                    Security = new NetTcpSecurity { Mode = SecurityMode.None },
                    MaxBufferSize = 4 * 1024 * 1024,
                    MaxBufferPoolSize = 8L * 1024 * 1024,
                    MaxReceivedMessageSize = 4L * 1024 * 1024,
                    ReaderQuotas = quotas,
                    ReceiveTimeout = TimeSpan.MaxValue,
                    SendTimeout = sendTimeout
                };
            case WcfBindingType.NetNamedPipe:
                return new NetNamedPipeBinding
                {
                    Name = bindingName,
                    TransferMode = TransferMode.Buffered,
                    MaxBufferSize = 4 * 1024 * 1024,
                    MaxBufferPoolSize = 8L * 1024 * 1024,
                    MaxReceivedMessageSize = 4L * 1024 * 1024,
                    ReaderQuotas = quotas,
                    ReceiveTimeout = TimeSpan.MaxValue,
                    SendTimeout = sendTimeout
                };
            default:
                throw new InvalidOperationException($"The ServiceBindingType returned an unexpected value: {effectiveBindingType}");
        }
    }

    public static Uri CreateServiceAddress(
        string endpointName,
        string uriScheme,
        int? netTcpPort = default)
    {
        var portPart = Uri.UriSchemeNetPipe.Equals(uriScheme) || netTcpPort is null or <= 0
            ? string.Empty
            : $":{netTcpPort}";
        return new Uri($"{uriScheme}://localhost{portPart}/{endpointName}");
    }

    private static string GenerateBindingName(
        WcfServiceNamingConfiguration bindingNamingConfig,
        WcfBindingType bindingType)
    {
        ArgumentNullException.ThrowIfNull(bindingNamingConfig, nameof(bindingNamingConfig));
        var bindingName = bindingType switch
        {
            WcfBindingType.NetTcp => bindingNamingConfig.NetTcpBindingName,
            WcfBindingType.NetNamedPipe => bindingNamingConfig.NetNamedPipeBindingName,
            _ => throw new InvalidOperationException($"The bindingType has an unexpected value: {bindingType}")
        };

        return bindingName;
    }

    public static Uri CreateServiceAddress(
        string endpointName,
        ThirdPartyConnectorConfig config = null,
        ThirdPartyConnectorInfo info = null)
    {
        var effectiveBindingType = GetEffectiveBindingType(config, info);
        var uriScheme = effectiveBindingType switch
        {
            WcfBindingType.NetTcp => Uri.UriSchemeNetTcp,
            WcfBindingType.NetNamedPipe => Uri.UriSchemeNetPipe,
            _ => Uri.UriSchemeNetPipe
        };
        return CreateServiceAddress(
            endpointName,
            uriScheme,
            config?.NetTcpPort > 0 ? config.NetTcpPort : info?.ServicePort);
    }

    private static WcfBindingType GetEffectiveBindingType(
        ThirdPartyConnectorConfig config,
        ThirdPartyConnectorInfo info)
    {
        // The binding type from info wins over config, which wins over the platform default.
        return info?.BindingType
               ?? config?.EffectiveBindingType
               ?? DefaultServiceBindingType;
    }
}
