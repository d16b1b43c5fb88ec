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

        // The interface is mapped to the concrete models type.
        var processor = factory.CreateProcessor<IMVVMProcessor>();

        Assert.IsType<MVVMProcessor>(processor);
        // The name is assembly-qualified, with the view model's assembly after the comma.
        Assert.Equal("DentalProcessors.ViewModels.MVVMProcessorViewModel, DentalProcessors.ViewModels", processor.ControlTypeName);
    }

    // The host's processors are looked up by assembly-qualified name in its DentalProcessors assembly.
    [Fact]
    public void FindsTheHostsAutoArticulatorProcessorAndItsApplicableTeeth()
    {
        var factory = Host.Get<IDentalProcessorFactoryService>();
        var tooth = new Tooth(36);

        Assert.Equal(typeof(DentalProcessors.AutoArticulatorProcessor), factory.GetConcreteTypeOfProcessor<IAutoArticulatorProcessor>());
        // Type.GetType resolves only if the host's DentalProcessors assembly can be loaded; both
        // lookups give the same Type object.
        Assert.Same(typeof(DentalProcessors.AutoArticulatorProcessor), Type.GetType("DentalProcessors.AutoArticulatorProcessor,DentalProcessors"));
        // A tooth with no parts still counts as applicable.
        Assert.True(Host.Get<IProcessorApplicableCheckerService>().IsApplicableProcessor<IAutoArticulatorProcessor>(new[] { tooth }));
    }

    // A bridge's teeth are offered for splitting unless a tooth says its part can't be split.
    [Fact]
    public void BridgeSplitLeavesOutOnlyTheTeethWhosePartCantBeSplit()
    {
        var splittable = new Tooth(14);
        splittable.AddPart(new ToothPart(ToothPartType.ABUTMENTBAR));
        var locked = new Tooth(24);
        locked.AddPart(new ToothPart(ToothPartType.ABUTMENTBAR));
        // Setting PartCantBeSplit to 1.0 keeps this tooth out.
        locked.SetConstructionParam(ConstructionParam.PartCantBeSplit, 1.0);
        // The processor reads settings through the static DependencyLocator, so a provider is
        // installed here and reset to null even when the assertion fails.
        DentalConfig.Ioc.DependencyLocator.ServiceProvider = new ServiceCollection().AddSingleton(new ApplicationSettingsProviderCAD()).BuildServiceProvider();
        try
        {
            Assert.Equal(new[] { splittable }, new BridgeSplitProcessor().GetApplicableTeeth(new List<Tooth> { splittable, locked }));
        }
        finally
        {
            DentalConfig.Ioc.DependencyLocator.ServiceProvider = null;
        }
    }
}
