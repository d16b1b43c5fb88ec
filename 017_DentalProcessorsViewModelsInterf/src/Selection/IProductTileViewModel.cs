using System.ComponentModel;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.Selection;
/// <summary>
/// A ViewModel for creating a group of Tiles during product selection where each tile represents a
/// supplier, a connection type or platform size all providing an image and a text description.
/// </summary>
public interface IProductTileViewModel : IViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// The supplier fields repeat ISupplierTileViewModel's members without inheriting that
    /// interface.
    /// </summary>
    string SupplierLogoPath { get; }
    string SupplierDisplayName { get; }
    string ProductPreviewPath { get; }
    string ProductDisplayName { get; }
    /// <summary>
    /// Full name alongside the short ProductDisplayName.
    /// </summary>
    string ProductFullDisplayName { get; }
}
