using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Services;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.ViewModels.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalConfig.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessors.ViewModels.Tests;

public class SelectionTests
{
    /// <summary>
    /// Two suppliers with one connection each, and each connection has a single platform size, so
    /// picking a supplier leaves exactly one connection tile.
    /// </summary>
    private static readonly ImplantConnectionModel Conical = new("Maker", "maker.png", "Conical", "conical.png", "C1",
        new[] { new ImplantConnectionPlatformSizeModel("Maker", "maker.png", "Conical", "conical.png", "4.1", "C1") });
    private static readonly ImplantConnectionModel Hex = new("Other", "other.png", "Hex", "hex.png", "H1",
        new[] { new ImplantConnectionPlatformSizeModel("Other", "other.png", "Hex", "hex.png", "3.5", "H1") });

    /// <summary>
    /// Returns the model as well, so tests can check that selections made on the view model land on
    /// it.
    /// </summary>
    private static (IConnectionSelectionViewModel, ImplantConnectionSelectionModel) LoadConnectionSelection(IServiceProvider provider)
    {
        var filters = provider.GetRequiredService<IImplantConfigFiltersFactoryService>();
        var filteringModel = new FilteringModel(filters.CreateConnectionGeometryTypeFilter(), filters.CreateFullTextFilter(),
            filters.CreatePartAngulationFilterModel(), filters.CreateProstheticComponentTypeFilter(), filters.CreateScrewChannelAngulationFilterModel(),
            filters.CreateConnectionIDFilterModel(), new FullTextConnectionFilterModel(), null);
        var model = new ImplantConnectionSelectionModel(new[] { new ImplantSupplierModel("Maker", "maker.png", new[] { Conical }),
            new ImplantSupplierModel("Other", "other.png", new[] { Hex }) }, filteringModel);
        var viewModel = provider.GetRequiredService<IViewModelWithModelFactoryService>().CreateViewModel<IConnectionSelectionViewModel>(model);
        return (viewModel, model);
    }

    [Fact]
    public void ChoosingAConnectionTileSelectsItsConnectionFiltersByItAndOffersItsPlatformSizes()
    {
        var (viewModel, model) = LoadConnectionSelection(Host.Start());
        var conicalTile = viewModel.FilteredProductViewModels.Single(tile => tile.ProductDisplayName == "Conical");

        // Selecting the tile must set the model's SelectedConnection and add the connection ID
        // filter to the active filters.
        viewModel.SelectedProductViewModel = conicalTile;

        Assert.Same(Conical, model.SelectedConnection);
        Assert.Same(conicalTile, viewModel.SelectedProductViewModel);
        Assert.Contains(model.FilteringModel.ConnectionIDFilter, model.FilteringModel.ActiveConfigFilters);
        Assert.Equal(new[] { "4.1" }, viewModel.PlatformSizeViewModels.Select(size => size.ProductDisplayName));

        // Choosing the only platform size must reach the connection ID filter, not just the view
        // model.
        viewModel.SelectedPlatformSizeViewModel = viewModel.PlatformSizeViewModels.Single();

        Assert.Equal("4.1", model.FilteringModel.ConnectionIDFilter.PlatformSize.PlatformSizeDisplayName);
    }

    [Fact]
    public void SupplierTileNarrowsTheConnectionTilesAndFilterChipsFollowTheSelections()
    {
        var (viewModel, model) = LoadConnectionSelection(Host.Start());
        var chips = viewModel.FilterChipsViewModel;

        // The supplier is picked first, so the product list then holds only its connection and
        // Single() finds Hex.
        viewModel.SelectedSupplierViewModel = viewModel.FilteredSupplierViewModels.Single(tile => tile.SupplierDisplayName == "Other");
        viewModel.SelectedProductViewModel = viewModel.FilteredProductViewModels.Single();

        Assert.Same(Hex, model.SelectedConnection);
        // Chips appear in selection order, supplier first and then connection.
        Assert.Equal(new[] { "Other", "Hex" }, chips.ActiveChips.Select(chip => chip.DisplayInformation));
        Assert.True(chips.CanReset);

        // Deleting the connection chip clears the connection but keeps the supplier chip and its
        // selection.
        chips.DeleteFilterChipCommand.Execute(chips.ActiveChips.Single(chip => chip.DisplayInformation == "Hex"));

        Assert.Null(model.SelectedConnection);
        Assert.Equal(new[] { "Other" }, chips.ActiveChips.Select(chip => chip.DisplayInformation));

        // Resetting clears the supplier too, and both connection tiles come back.
        chips.ResetAllChipsCommand.Execute(null);

        Assert.Null(model.SelectedSupplier);
        Assert.Empty(chips.ActiveChips);
        Assert.Equal(2, viewModel.FilteredProductViewModels.Count());
    }

    [Fact]
    public void TheProstheticFilterChipsTakeTheFilteringModelOfTheNextTooth()
    {
        var provider = Host.Start();
        var filters = provider.GetRequiredService<IImplantConfigFiltersFactoryService>();
        FilteringModel NewFilteringModel() => new(filters.CreateConnectionGeometryTypeFilter(), filters.CreateFullTextFilter(),
            filters.CreatePartAngulationFilterModel(), filters.CreateProstheticComponentTypeFilter(), filters.CreateScrewChannelAngulationFilterModel(),
            filters.CreateConnectionIDFilterModel(), new FullTextConnectionFilterModel(), null);
        var firstTooth = NewFilteringModel();
        // The search string is set and the filter is added to the active filters; its chip shows
        // the string in quotes, e.g. abc becomes "abc".
        firstTooth.FullTextFilter.AppliedSearchString = "abc";
        firstTooth.ActiveConfigFilters.Add(firstTooth.FullTextFilter);
        var chips = provider.GetRequiredService<IViewModelWithModelFactoryService>().CreateViewModel<ProstheticFilterChipsViewModel>(firstTooth);
        Assert.Equal(new[] { "\"abc\"" }, chips.ActiveChips.Select(chip => chip.DisplayInformation));

        // Loading the next tooth's fresh model must drop the first tooth's chips instead of
        // carrying them over.
        chips.Load(NewFilteringModel());

        Assert.Empty(chips.ActiveChips);
    }
}

public class ToothSelectionTests
{
    [Fact]
    public void EachToothGetsItsPartsSelectionTheCurrentToothIsSelectedAndEndingItsSelectionIsFollowed()
    {
        var provider = Host.Start();
        var jaw = new Jaw();
        // Two teeth on one jaw, each with scan data, so the main model holds one parts selection
        // per tooth.
        var teeth = new[] { 35, 36 }.Select(number => new Tooth(number) { Jaw = jaw }).ToList();
        jaw.Teeth.AddRange(teeth);
        teeth.ForEach(tooth => tooth.AddPart(new ToothPart(ToothPartType.ScanData)));
        var mainModel = provider.GetRequiredService<DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.IMarkerMatchingMainModelService>()
            .Create(teeth, false, Array.Empty<ImplantConfig>());

        var viewModel = provider.GetRequiredService<IViewModelWithModelFactoryService>().CreateViewModel<IToothSelectionViewModel>(mainModel);

        Assert.Equal(mainModel.ImplantPartsSelectionForTeeth, viewModel.ComponentsForTeeth.Select(tooth => tooth.Model));
        // The selected tooth starts as the main model's current tooth, and a selection is ongoing
        // from the start.
        Assert.Same(mainModel.ImplantPartsSelectionForCurrentTooth, viewModel.SelectedTooth.Model);
        Assert.True(viewModel.AnySelectionOngoing);
        // The handler is attached before the model changes, so the notification is captured.
        var raised = new List<string>();
        ((System.ComponentModel.INotifyPropertyChanged)viewModel).PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Ending the selection on the model side must update AnySelectionOngoing and also raise
        // its change notification.
        mainModel.ImplantPartsSelectionForCurrentTooth.ProstheticSelectionModel.Set(model => model.IsSelectionOngoing, false);

        Assert.False(viewModel.AnySelectionOngoing);
        Assert.Contains(nameof(IToothSelectionViewModel.AnySelectionOngoing), raised);
    }
}
