/*
 * Tests how connector config and running-connector info become WCF client bindings and addresses,
 * and what a CoreWCF service builder gets from the connector extensions. The client half calls the
 * static ThirdPartyConnectorConfig factories directly. The service half sets up a ServiceBuilder,
 * opens it, and then inspects its endpoints, its hosts and what reached a recording storage.
 */
using System.ServiceModel;
using CoreWCF.Configuration;
using log4net;
using Welnodor.ThirdPartyConnector.Common.Wcf;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

public class WcfTests
{
    /// <summary>
    /// Shared by both tests: the endpoint name becomes the path of every address below, and the two
    /// binding names must appear on the created bindings.
    /// </summary>
    private static readonly WcfServiceNamingConfiguration Naming = new() { EndpointName = "Connector/Transfer", NetTcpBindingName = "TcpName", NetNamedPipeBindingName = "PipeName" };

    [Fact]
    public void ClientBindingsAndAddressesFollowConfigAndInfo()
    {
        var tcpConfig = new ThirdPartyConnectorConfig { NetTcpPort = 8123, DesiredBindingType = WcfBindingType.NetTcp, SendTimeout = TimeSpan.FromSeconds(10) };
        var tcp = Assert.IsType<NetTcpBinding>(ThirdPartyConnectorConfig.CreateBinding(Naming, tcpConfig));
        // Client TCP binding: named from Naming, no security, send timeout taken from the config,
        // and a 4 MiB message limit (4 × 1024 × 1024 = 4,194,304 bytes).
        Assert.Equal(("TcpName", SecurityMode.None, TimeSpan.FromSeconds(10), 4L * 1024 * 1024), (tcp.Name, tcp.Security.Mode, tcp.SendTimeout, tcp.MaxReceivedMessageSize));
        // With a config only, localhost, the config's port 8123 and the endpoint name form the
        // address.
        Assert.Equal(new Uri("net.tcp://localhost:8123/Connector/Transfer"), ThirdPartyConnectorConfig.CreateServiceAddress(Naming.EndpointName, tcpConfig));

        // The running connector's info wins over the config; named pipe addresses carry no port.
        var pipeInfo = new ThirdPartyConnectorInfo { BindingType = WcfBindingType.NetNamedPipe, ServicePort = 9000 };
        var pipe = Assert.IsType<NetNamedPipeBinding>(ThirdPartyConnectorConfig.CreateBinding(Naming, tcpConfig, pipeInfo));
        Assert.Equal(("PipeName", TimeSpan.FromSeconds(10)), (pipe.Name, pipe.SendTimeout));
        Assert.Equal(new Uri("net.pipe://localhost/Connector/Transfer"), ThirdPartyConnectorConfig.CreateServiceAddress(Naming.EndpointName, null, pipeInfo));

        // Given only info, the remote address takes the info's port and carries an identity whose
        // claim resource is localhost.
        var remote = ThirdPartyConnectorConfig.CreateRemoteAddress(Naming.EndpointName, info: new ThirdPartyConnectorInfo { BindingType = WcfBindingType.NetTcp, ServicePort = 9000 });
        Assert.Equal((new Uri("net.tcp://localhost:9000/Connector/Transfer"), "localhost"), (remote.Uri, remote.Identity.IdentityClaim.Resource));
        // A config left at its default port 0 takes the running connector's port.
        Assert.Equal(new Uri("net.tcp://localhost:9000/Connector/Transfer"), ThirdPartyConnectorConfig.CreateServiceAddress(Naming.EndpointName, new ThirdPartyConnectorConfig(), new ThirdPartyConnectorInfo { BindingType = WcfBindingType.NetTcp, ServicePort = 9000 }));
        // A config that sets no send timeout yields 90 seconds.
        Assert.Equal(TimeSpan.FromSeconds(90), ThirdPartyConnectorConfig.CreateBinding(Naming, new ThirdPartyConnectorConfig { DesiredBindingType = WcfBindingType.NetTcp }).SendTimeout);
        // With no binding type chosen, NetTcp is in effect.
        Assert.Equal(WcfBindingType.NetTcp, new ThirdPartyConnectorConfig().EffectiveBindingType);
        // A null naming configuration is rejected at once.
        Assert.Throws<ArgumentNullException>(() => ThirdPartyConnectorConfig.CreateBinding(null));
    }

    [Fact]
    public void ServiceBuilderGetsTheEndpointMetadataAddressesAndConnectorInfo()
    {
        var builder = new ServiceBuilder();
        var storage = new RecordingStorage();
        var config = new ThirdPartyConnectorConfig { NetTcpPort = 8123, DesiredBindingType = WcfBindingType.NetTcp };

        // The endpoint, metadata and connector info are set up first and are inspected only after
        // Open.
        builder.AddDebuggableServiceAndEndpoint<TestService, ITestContract>(Naming, config);
        builder.WriteConnectorInformationFile<TestService>(config.EffectiveBindingType, storage);
        builder.Open();

        var endpoint = Assert.Single(builder.Endpoints);
        var binding = Assert.IsType<CoreWCF.NetTcpBinding>(endpoint.Binding);
        // The server-side binding matches the client one: same name, no security and a 4 MiB
        // buffer.
        Assert.Equal(("TcpName", CoreWCF.SecurityMode.None, 4 * 1024 * 1024), (binding.Name, binding.Security.Mode, binding.MaxBufferSize));
        Assert.Equal((typeof(ITestContract), new Uri("net.tcp://localhost:8123/Connector/Transfer")), (endpoint.Contract, endpoint.Address));
        // The metadata base address is HTTP on port 8124, one above the 8123 TCP port in this
        // case.
        Assert.Contains(new Uri("http://localhost:8124/Connector/Transfer"), Assert.Single(builder.Hosts).BaseAddresses);
        // The service has a debug behaviour, but under this config it leaves exception details out
        // of faults.
        Assert.False(builder.Services[typeof(TestService)].DebugBehavior.IncludeExceptionDetailInFaults);
        // The written info carries the configured port, this process's id and the binding type.
        Assert.Equal((8123, Environment.ProcessId, WcfBindingType.NetTcp), (storage.Info.ServicePort, storage.Info.ProcessId, storage.Info.BindingType));

        var pipeBuilder = new ServiceBuilder();
        pipeBuilder.AddDebuggableServiceAndEndpoint<TestService, ITestContract>(Naming, new ThirdPartyConnectorConfig { DesiredBindingType = WcfBindingType.NetNamedPipe });
        // A named pipe config yields a CoreWCF named pipe binding under the pipe name.
        Assert.Equal("PipeName", Assert.IsType<CoreWCF.NetNamedPipeBinding>(Assert.Single(pipeBuilder.Endpoints).Binding).Name);
        // A default config has metadata HTTP port 0.
        Assert.Equal(0, ConnectorServiceBuilderExtensions.GetMetaDataHttpPort(new ThirdPartyConnectorConfig()));
    }

    public interface ITestContract;

    public class TestService : ITestContract;

    /// <summary>
    /// Keeps only the last info handed to WriteLocalConnectorInfoAsync; every other member throws
    /// NotSupportedException.
    /// </summary>
    private class RecordingStorage : IConnectorStorage
    {
        public ThirdPartyConnectorInfo Info { get; private set; }

        public Task WriteLocalConnectorInfoAsync(ThirdPartyConnectorInfo serviceInfo, string directory = null, ILog log = null)
        {
            Info = serviceInfo;
            return Task.CompletedTask;
        }

        public Task WriteLocalConnectorConfigAsync(ThirdPartyConnectorConfig config, string directory = null, ILog log = null) => throw new NotSupportedException();
        public bool TryReadLocalConnectorInfo(string directory, ILog log, out ThirdPartyConnectorInfo info) => throw new NotSupportedException();
        public bool TryReadLocalConnectorInfo(string directory, out ThirdPartyConnectorInfo info) => throw new NotSupportedException();
        public bool TryReadLocalConnectorConfig(string directory, ILog log, out ThirdPartyConnectorConfig config) => throw new NotSupportedException();
        public ThirdPartyConnectorConfig LoadOrCreateLocalConfig(string directory = null) => throw new NotSupportedException();
    }
}
