/*
 * Registers a CoreWCF service with an endpoint built from the connector configuration, and records
 * details of the running process through connector storage. AddDebuggableServiceAndEndpoint turns
 * the System.ServiceModel binding from ThirdPartyConnectorConfig into its CoreWCF counterpart with
 * ToCoreWcfBinding. It also adds HTTP and HTTPS base addresses on a metadata port one above the
 * TCP port. WriteConnectorInformationFile hooks host configuration so that the binding type,
 * process identity and any net.tcp port are passed to IConnectorStorage.
 */
using System.Diagnostics;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Configuration;
using NetNamedPipeBinding = CoreWCF.NetNamedPipeBinding;
using NetNamedPipeBindingWcfCore = System.ServiceModel.NetNamedPipeBinding;
using NetTcpBinding = CoreWCF.NetTcpBinding;
using NetTcpBindingWcfCore = System.ServiceModel.NetTcpBinding;

namespace Welnodor.ThirdPartyConnector.Common.Wcf;

public static class ConnectorServiceBuilderExtensions
{
    public static void AddDebuggableServiceAndEndpoint<TService, TContract>(
        this IServiceBuilder serviceBuilder,
        WcfServiceNamingConfiguration wcfServiceNamingConfiguration,
        ThirdPartyConnectorConfig config)
        where TService : class
    {
        var binding = ThirdPartyConnectorConfig.CreateBinding(wcfServiceNamingConfiguration, config);
        // The endpoint address comes from config, while the base addresses below use the metadata
        // port.
        var serviceEndpointAddress = ThirdPartyConnectorConfig.CreateServiceAddress(wcfServiceNamingConfiguration.EndpointName, config);
        var metaDataPort = GetMetaDataHttpPort(config);
        serviceBuilder.AddService<TService>(options =>
        {
            // Transport diagnostics metadata in faults only while a debugger is attached. This adds details for thrown exceptions.
            options.DebugBehavior.IncludeExceptionDetailInFaults = Debugger.IsAttached;
            // HTTP and HTTPS base addresses share the same metadata port.
            options.BaseAddresses.Add(
                ThirdPartyConnectorConfig.CreateServiceAddress(
                    wcfServiceNamingConfiguration.EndpointName,
                    Uri.UriSchemeHttp,
                    metaDataPort));
            options.BaseAddresses.Add(
                ThirdPartyConnectorConfig.CreateServiceAddress(
                    wcfServiceNamingConfiguration.EndpointName,
                    Uri.UriSchemeHttps,
                    metaDataPort));
        }).AddServiceEndpoint<TService, TContract>(
            ToCoreWcfBinding(binding),
            serviceEndpointAddress);
    }

    /// <summary>
    /// Derives the metadata port from the TCP port. For example, NetTcpPort 8080 gives 8081. A TCP
    /// port of 0 passes through as 0 instead of becoming 1.
    /// </summary>
    public static int GetMetaDataHttpPort(ThirdPartyConnectorConfig config)
    {
        return config.NetTcpPort != 0 ? config.NetTcpPort + 1 : 0;
    }

    /// <summary>
    /// Copies the name, buffer sizes, reader quotas and timeouts from the System.ServiceModel
    /// binding into a new CoreWCF binding. Named pipes always use buffered transfer, and TCP always
    /// has security mode None, whatever the source binding says. Any binding that is neither
    /// NetNamedPipe nor NetTcp yields null.
    /// </summary>
    private static Binding ToCoreWcfBinding(System.ServiceModel.Channels.Binding binding)
    {
        return binding switch
        {
            NetNamedPipeBindingWcfCore namedPipeBindingWcfCore => new NetNamedPipeBinding
            {
                Name = namedPipeBindingWcfCore.Name,
                TransferMode = CoreWCF.TransferMode.Buffered,
                MaxBufferSize = namedPipeBindingWcfCore.MaxBufferSize,
                MaxBufferPoolSize = namedPipeBindingWcfCore.MaxBufferPoolSize,
                MaxReceivedMessageSize = namedPipeBindingWcfCore.MaxReceivedMessageSize,
                ReaderQuotas = namedPipeBindingWcfCore.ReaderQuotas,
                CloseTimeout = namedPipeBindingWcfCore.CloseTimeout,
                OpenTimeout = namedPipeBindingWcfCore.OpenTimeout,
                ReceiveTimeout = namedPipeBindingWcfCore.ReceiveTimeout,
                SendTimeout = namedPipeBindingWcfCore.SendTimeout
            },
            NetTcpBindingWcfCore netTcpBindingWcfCore => new NetTcpBinding
            {
                Name = netTcpBindingWcfCore.Name,
                Security = new NetTcpSecurity
                {
                    Mode = SecurityMode.None
                },
                MaxBufferSize = netTcpBindingWcfCore.MaxBufferSize,
                MaxBufferPoolSize = netTcpBindingWcfCore.MaxBufferPoolSize,
                MaxReceivedMessageSize = netTcpBindingWcfCore.MaxReceivedMessageSize,
                ReaderQuotas = netTcpBindingWcfCore.ReaderQuotas,
                CloseTimeout = netTcpBindingWcfCore.CloseTimeout,
                OpenTimeout = netTcpBindingWcfCore.OpenTimeout,
                ReceiveTimeout = netTcpBindingWcfCore.ReceiveTimeout,
                SendTimeout = netTcpBindingWcfCore.SendTimeout
            },
            _ => null
        };
    }

    /// <summary>
    /// Runs inside host configuration, so the host's final base addresses can be read when the info
    /// is built.
    /// </summary>
    public static void WriteConnectorInformationFile<TService>(
        this IServiceBuilder serviceBuilder,
        WcfBindingType effectiveBindingType,
        IConnectorStorage connectorStorage)
        where TService : class
    {
        serviceBuilder.ConfigureServiceHostBase<TService>(host =>
        {
            // The port is null unless the binding type is NetTcp and the host has a net.tcp base
            // address. In that case it comes from the first such address.
            var port = effectiveBindingType is WcfBindingType.NetTcp
                ? host.BaseAddresses.FirstOrDefault(uri => uri.Scheme == Uri.UriSchemeNetTcp)?.Port
                : null;
            var currentProcess = Process.GetCurrentProcess();
            var runningService = new ThirdPartyConnectorInfo
            {
                BindingType = effectiveBindingType,
                ProcessId = currentProcess.Id,
                ProcessName = currentProcess.ProcessName,
                ProcessPath = currentProcess.MainModule?.FileName ?? string.Empty,
                ServicePort = port
            };

            // The returned task is not awaited, so the host callback does not wait for the write
            // to finish.
            connectorStorage
                .WriteLocalConnectorInfoAsync(runningService)
                .ConfigureAwait(false);
        });
    }
}
