/*
 * Registers this assembly's view models and services with a
 * Microsoft.Extensions.DependencyInjection service collection. Singletons are created once per
 * provider and shared, while transients are created anew on every resolve. The host calls
 * Bootstrap on the collection before building a provider, and nothing is resolved here.
 */
using Microsoft.Extensions.DependencyInjection;
using DentalConfig.Bootstrap;
using DentalProcessors.ViewModels.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.ToothPlacement;
using DentalProcessors.ViewModels.BridgeSplit;
using DentalProcessors.Models.BridgeSplit.Service;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Service;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using DentalProcessors.ViewModels.Interface.Articulator;
using DentalProcessors.ViewModels.Articulator;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using DentalProcessors.ViewModels.Interface.MinThickness;
using DentalProcessors.ViewModels.MinThickness;

namespace DentalProcessors.ViewModels.Bootstrap
{
  /// <summary>
  /// Entry point reached through IBootstrapModule; it holds no state, so calling Bootstrap on two
  /// collections registers the same set in each.
  /// </summary>
  public class BootstrapModule : IBootstrapModule
  {
    /// <summary>
    /// Only adds registrations; their order matters where a service type is added more than once,
    /// because a single resolve gets the last one added while an IEnumerable resolve gets all of
    /// them in the order added.
    /// </summary>
    public void Bootstrap(IServiceCollection serviceRegistry)
    {
      // Each Add call returns the same collection, so the discard only drops the chain's result.
      // Both movement-mode classes share IBridgeSplitterMovementModeViewModel: resolving an
      // IEnumerable of it yields Move then Rotate, while a single resolve gets Rotate. The open
      // generic FilterOptionViewModel<> serves any closed FilterOptionViewModel<T> on request. The
      // two morphing config services are registered under their own class names, so a consumer
      // picks the AI-crown or single-tooth settings by requesting that class.
      _ = serviceRegistry
        .AddSingleton<IBridgeSplitterFreeformingService, BridgeSplitterFreeformingService>()
        .AddSingleton<IToothLegendService, ToothLegendService>()

        .AddSingleton<IBridgeSplitDirectionSelectionViewModelConfigService, BridgeSplitDirectionSelectionViewModelConfigService>()

        .AddTransient<IBridgeSplitDirectionSelectionViewModel, BridgeSplitDirectionSelectionViewModel>()
        .AddTransient<IBridgeSplitterMovementModeViewModel, BridgeSplitterMovementModeMoveViewModel>()
        .AddTransient<IBridgeSplitterMovementModeViewModel, BridgeSplitterMovementModeRotateViewModel>()

        .AddTransient(typeof(Selection.FilterOptionViewModel<>))
        .AddTransient<IToothWithLegendViewModel, ToothWithLegendViewModel>()
        .AddTransient<IMarkerMatchingViewModel, MarkerMatchingViewModel>()
        .AddTransient<IMarkerMatchingSceneViewModel, MarkerMatchingSceneViewModel>()
        .AddTransient<IProstheticSupplierTileViewModel, ProstheticSupplierTileViewModel>()
        .AddTransient<ILibraryInfoViewModel, LibraryInfoViewModel>()
        .AddTransient<IFilteringViewModel, FilteringViewModel>()
        .AddTransient<IProstheticSelectionViewModel, ProstheticSelectionViewModel>()
        .AddTransient<IConnectionSelectionViewModel, ConnectionSelectionViewModel>()
        .AddTransient<IImplantPartsSelectionForToothViewModel, ImplantPartsSelectionForToothViewModel>()
        .AddTransient<IPlatformSizeTileViewModel, PlatformSizeTileViewModel>()
        .AddTransient<IConnectionTileViewModel, ConnectionTileViewModel>()
        .AddTransient<IConnectionSelectionViewModel, ConnectionSelectionViewModel>()
        .AddTransient<IImplantSupplierTileViewModel, ImplantSupplierTileViewModel>()
        .AddTransient<IToothSelectionViewModel, ToothSelectionViewModel>()
        .AddTransient<IComponentSystemTileViewModel, ComponentSystemTileViewModel>()
        .AddTransient<IComponentTypeViewModel, ComponentTypeViewModel>()
        .AddTransient<IComponentSubTypeViewModel, ComponentSubTypeViewModel>()
        .AddTransient<SelectedSupplierChipViewModel>()
        .AddTransient<SelectedImplantSupplierChipViewModel>()
        .AddTransient<SelectedConnectionChipViewModel>()
        .AddTransient<ConnectionFilterChipsViewModel>()
        .AddTransient<ProstheticFilterChipsViewModel>()
        .AddTransient<ConfigFilterChipViewModel>()

        .AddTransient<IInstantAnatomicToothMorphingViewModelInAICrown, InstantAnatomicToothMorphingAICrownViewModel>()
        .AddTransient<IInstantAnatomicToothMorphingViewModel, InstantAnatomicToothMorphingSingleToothViewModel>()

        .AddSingleton<InstantAnatomicToothMorphingViewModelInAICrownConfigService>()
        .AddSingleton<InstantAnatomicToothMorphingViewModelInSingleToothPlacementConfigService>()

        .AddTransient<IMinThicknessSpecialHandlingViewModel, MinThicknessSpecialHandlingViewModel>()
        .AddTransient<IAutoArticulatorViewModel,AutoArticulatorViewModel>();
    }
  }
}
