/*
 * A single component type or subtype entry, with its shown name and whether the current filters
 * keep it.
 */
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IComponentTypeOrSubTypeViewModel : IViewModelWithModel
{
    string DisplayName { get; }
    bool IsMatchingCurrentFilters { get; }
}
