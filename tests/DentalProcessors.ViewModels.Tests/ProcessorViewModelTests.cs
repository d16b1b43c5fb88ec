using DentalHelperLib;
using DentalProcessors.Models;
using DentalProcessors.Models.BridgeSplit.Service;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.ViewModels.Interface.Articulator;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessors.ViewModels.Tests;

/// <summary>
/// Runs each processor type through the factory, checking the view model's type and that it holds
/// the same processor instance.
/// </summary>
public class ProcessorViewModelTests
{
    // The abutment marker view model's creation reaches WPF's CommandManager (matching view model), so it is not
    // created here.
    [Theory]
    [InlineData(typeof(MVVMProcessor), typeof(MVVMProcessorViewModel))]
    [InlineData(typeof(BridgeSplitProcessor), typeof(BridgeSplitProcessorViewModel))]
    [InlineData(typeof(ArticulatorBiteforkRegistrationProcessor), typeof(ArticulatorBiteforkRegistrationViewModel))]
    public void TheHostCreatesEachProcessorsViewModelFromItsControlTypeNameWithTheProcessor(Type processorType, Type viewModelType)
    {
        Host.Start();
        var processor = (IProcessor)Activator.CreateInstance(processorType);
        // The factory is given a processor with one applicable tooth that carries scan data and is
        // linked into its jaw.
        processor.ApplicableTeeth = [Tooth36()];

        var viewModel = DentalProcessors.ProcessorFactory.CreateViewModelForExistingProcessor(processor);

        Assert.IsType(viewModelType, viewModel);
        // Read by reflection so one check covers all three view model types; a type without a
        // public Processor property makes GetProperty return null and the test throw.
        Assert.Same(processor, viewModelType.GetProperty("Processor").GetValue(viewModel));
    }

    /// <summary>
    /// The tooth and its jaw point at each other: the tooth's Jaw is set and the tooth is added to
    /// the jaw's Teeth.
    /// </summary>
    private static Tooth Tooth36()
    {
        var jaw = new Jaw();
        var tooth = new Tooth(36) { Jaw = jaw };
        jaw.Teeth.Add(tooth);
        tooth.AddPart(new ToothPart(ToothPartType.ScanData));
        return tooth;
    }

    [Fact]
    public void SelectingTheOtherMovementModePreparesTheSplitterForIt()
    {
        // The provider is kept so the freeforming service can be read from the same container the
        // view model was built from.
        var provider = Host.Start();
        var processor = new BridgeSplitProcessor { ApplicableTeeth = [Tooth36()] };
        var viewModel = (BridgeSplitProcessorViewModel)DentalProcessors.ProcessorFactory.CreateViewModelForExistingProcessor(processor);
        var splitter = new ToothPart();
        // Assigned after the view model exists, so switching the mode must prepare whichever
        // splitter is current at that moment.
        processor.SplitModel.BridgeSplitter = splitter;
        var modes = viewModel.MovementModes.ToList();
        Assert.Equal(BridgeSplitterMovementMode.Move, viewModel.SelectedMovementMode);

        // The new mode is selected before the old one is cleared, so both are briefly selected;
        // the result must still be Rotate.
        modes[1].Selected = true;
        modes[0].Selected = false;

        Assert.Equal(BridgeSplitterMovementMode.Rotate, viewModel.SelectedMovementMode);
        Assert.Equal(BridgeSplitterMovementMode.Rotate, ((BridgeSplitterFreeformingService)provider.GetRequiredService<IBridgeSplitterFreeformingService>()).MovementMode);
        Assert.True(splitter.FreeformingAllowed);
        Assert.True(viewModel.IsSplitterActive);
    }

    [Fact]
    public void TheBootstrapResolvesEveryRegisteredViewModelAndService()
    {
        var registrations = new ServiceCollection();
        new DentalProcessors.ViewModels.Bootstrap.BootstrapModule().Bootstrap(registrations);
        var provider = Host.Start();

        // Open generic definitions cannot be resolved as they stand; the closed
        // FilterOptionViewModel<bool> is checked below instead.
        foreach (var registration in registrations.Where(r => !r.ServiceType.IsGenericTypeDefinition))
            Assert.IsAssignableFrom(registration.ServiceType, provider.GetService(registration.ServiceType));
        // Order matters: Move comes first and Rotate second, which the movement mode test relies
        // on when it picks modes[1].
        Assert.Equal(new[] { BridgeSplitterMovementMode.Move, BridgeSplitterMovementMode.Rotate },
            provider.GetServices<IBridgeSplitterMovementModeViewModel>().Select(mode => mode.MovementType));
        Assert.NotNull(provider.GetService<Selection.FilterOptionViewModel<bool>>());
    }

    // No double stands in for an own interface (Host): the morphing, imprint and min thickness services are the parts' own.
    // (The morphing helper, the host's freeforming engine, names Windows Forms key events and cannot load here.)
    [Fact]
    public void ToothMorphingAndTheAutoArticulatorResolveFromThePartsBootstraps()
    {
        var provider = Host.Start();

        var morphing = provider.GetRequiredService<IInstantAnatomicToothMorphingViewModel>();
        var crownMorphing = provider.GetRequiredService<DentalProcessors.ViewModels.IInstantAnatomicToothMorphingViewModelInAICrown>();
        var articulator = provider.GetRequiredService<IAutoArticulatorViewModel>();

        Assert.Equal("InstantAnatomicToothMorphingSingleToothViewModel", morphing.GetType().Name);
        Assert.Equal("InstantAnatomicToothMorphingAICrownViewModel", crownMorphing.GetType().Name);
        Assert.Equal("AutoArticulatorViewModel", articulator.GetType().Name);
        Assert.Equal("MinThicknessSpecialHandlingViewModel", morphing.MinThicknessSpecialHandlingViewModel.GetType().Name);
        Assert.Equal("AutoArticulatorViewModel", morphing.AutoArticulatorViewModel.GetType().Name);
    }
}
