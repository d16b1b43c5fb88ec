namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// A prosthetic component type entry of the prosthetic selection.
/// </summary>
public interface IComponentTypeViewModel : IComponentTypeOrSubTypeViewModel
{
}
