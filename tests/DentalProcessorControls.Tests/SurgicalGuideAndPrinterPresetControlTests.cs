/*
 * Checks that processors find their controls. The surgical guide processor's control type name
 * must appear among the names ProcessorControlTypeNameTests.ControlAssemblyTypeNames returns. The
 * part's bootstrap module must register the printer preset view model.
 */
using DentalConfig.Ioc;
using DentalProcessorControls.PrinterPresets;
using DentalProcessors;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessorControls.Tests
{
    public class SurgicalGuideAndPrinterPresetControlTests
    {
        [Fact]
        public void TheHostCreatesTheSurgicalGuideManufacturingParametersControlOfThePart()
        {
            string name = new SurgicalGuideManufacturingParametersProcessor().ControlTypeName;
            Assert.Equal("DentalProcessorControls.SurgicalGuide.SurgicalGuideManufacturingParametersProcessorControl", name);
            Assert.Contains(name, ProcessorControlTypeNameTests.ControlAssemblyTypeNames());
        }

        [Fact]
        public void TheAttachmentsControlGetsThePrinterPresetViewModelThePartRegisters()
        {
            var services = new ServiceCollection();
            new DentalProcessorControls.Bootstrap.BootstrapModule().Bootstrap(services);
            // The built provider is stored in the static DependencyLocator, so it stays in place
            // for tests that run afterwards.
            DependencyLocator.ServiceProvider = services.BuildServiceProvider();

            Assert.IsType<PrinterPresetViewModel>(DependencyLocator.GetDependency<PrinterPresetViewModel>());
        }
    }
}
