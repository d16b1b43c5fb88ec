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

    // The host's processors are looked up by assembly-qualified name in its DentalProcessors assembly.
    [Fact]
    public void FindsTheHostsAutoArticulatorProcessorAndItsApplicableTeeth()
    {
        var factory = Host.Get<IDentalProcessorFactoryService>();
        var tooth = new Tooth(36);

        Assert.Equal(typeof(DentalProcessors.AutoArticulatorProcessor), factory.GetConcreteTypeOfProcessor<IAutoArticulatorProcessor>());
        Assert.Same(typeof(DentalProcessors.AutoArticulatorProcessor), Type.GetType("DentalProcessors.AutoArticulatorProcessor,DentalProcessors"));
        Assert.True(Host.Get<IProcessorApplicableCheckerService>().IsApplicableProcessor<IAutoArticulatorProcessor>(new[] { tooth }));
    }
}
