namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

/// <summary>
/// A prosthetic component subtype entry of the prosthetic selection.
/// </summary>
public interface IComponentSubTypeViewModel : IComponentTypeOrSubTypeViewModel
{
}
