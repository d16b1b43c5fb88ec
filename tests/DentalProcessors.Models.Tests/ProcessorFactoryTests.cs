using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Bootstrap;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessors.Models.Tests;

public class ProcessorFactoryTests
{
    [Fact]
    public void CreatesTheModelsProcessorFromItsInterface()
    {
        var services = new ServiceCollection();
        new BootstrapModule().Bootstrap(services);
        var factory = services.BuildServiceProvider().GetRequiredService<IDentalProcessorFactoryService>();

        var processor = factory.CreateProcessor<IMVVMProcessor>();

        Assert.IsType<MVVMProcessor>(processor);
        Assert.Equal("DentalProcessors.ViewModels.MVVMProcessorViewModel, DentalProcessors.ViewModels", processor.ControlTypeName);
    }
}
