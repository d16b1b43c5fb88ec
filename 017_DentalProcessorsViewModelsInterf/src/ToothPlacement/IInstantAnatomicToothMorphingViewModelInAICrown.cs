using DentalProcessors.ViewModels.Interface.ToothPlacement;

namespace DentalProcessors.ViewModels;

/// <summary>
/// Tooth morphing view model of the AI crown workflow, with the AI crown defaults.
/// </summary>
public interface IInstantAnatomicToothMorphingViewModelInAICrown : IInstantAnatomicToothMorphingViewModel
{
}
