using DentalProcessors.Models.Bootstrap;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessors.Models.Tests;

public class BootstrapTests
{
    [Fact]
    public void EveryRegisteredServiceResolves()
    {
        var services = Host.Services();
        // ValidateOnBuild throws while building if any registration can't be constructed.
        var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });

        var own = new ServiceCollection();
        new BootstrapModule().Bootstrap(own);
        // Only the module's own service types are resolved, not the host doubles.
        Assert.All(own.Select(d => d.ServiceType), t => Assert.NotNull(provider.GetRequiredService(t)));
    }
}
