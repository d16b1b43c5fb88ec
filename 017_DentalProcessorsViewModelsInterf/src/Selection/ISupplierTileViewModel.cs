using System.ComponentModel;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.Selection;
/// <summary>
/// A ViewModel for creating a group of Tiles during product selection where each tile represents a
/// supplier and provides an image logo and a display name.
/// </summary>
public interface ISupplierTileViewModel : IViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// The logo is given as a path string, and the view loads the image from it.
    /// </summary>
    string SupplierLogoPath { get; }
    string SupplierDisplayName { get; }
}
