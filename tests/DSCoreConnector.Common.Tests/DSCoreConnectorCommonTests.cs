using DSCoreConnector.Common.Model;
using Welnodor.ThirdPartyConnector.Common.Wcf;

namespace DSCoreConnector.Common.Tests;

public class DSCoreConnectorCommonTests
{
    [Fact]
    public void StatusMatchingIgnoresCaseAndNeverMatchesEmpty()
    {
        Assert.True(DSCoreCaseStatus.IsStatus("in_design", DSCoreCaseStatus.InDesign));
        Assert.True(DSCoreCaseStatus.IsStatus("SHIPPED", DSCoreCaseStatus.Shipped));
        Assert.False(DSCoreCaseStatus.IsStatus("DESIGN_ON_HOLD", DSCoreCaseStatus.InDesign));
        Assert.False(DSCoreCaseStatus.IsStatus(null, DSCoreCaseStatus.Draft));
        Assert.False(DSCoreCaseStatus.IsStatus("", ""));
    }

    [Fact]
    public void ConnectorNamesItsArchiveAndTransferEndpoint()
    {
        Assert.Equal("A17.zip", Constants.GetDefaultImportArchiveFileName("A17"));
        var config = new ThirdPartyConnectorConfig { NetTcpPort = 8123, DesiredBindingType = WcfBindingType.NetTcp };
        Assert.Equal(new Uri("net.tcp://localhost:8123/DSCoreConnector/Transfer"), ThirdPartyConnectorConfig.CreateServiceAddress(Constants.WcfBindingConfig.EndpointName, config));
        Assert.Equal("DSCoreConnectorNetTcpBinding", ThirdPartyConnectorConfig.CreateBinding(Constants.WcfBindingConfig, config).Name);
    }
}
