using System.Collections.Generic;
using System.Windows.Input;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.Selection;
/// <summary>
/// This interface provides a way to control a filtered or not according to supplier
/// selection of available products for a single tooth.
/// </summary>
public interface ISingleToothProductSelectionViewModel : IViewModel
{
    string ToothNumber { get; }
    /// <summary>
    /// Typed as object; this is the product itself, separate from its tile view model.
    /// </summary>
    object SelectedProduct { get; }
    string SearchText { get; set; }
    IFilterChipsViewModel FilterChipsViewModel { get; }
    IProductTileViewModel SelectedProductViewModel { get; set; }
    /// <summary>
    /// Filtered lists depend on the search text, the filter chips and the selected supplier.
    /// </summary>
    IEnumerable<IProductTileViewModel> FilteredProductViewModels { get; }
    ISupplierTileViewModel SelectedSupplierViewModel { get; set; }
    IEnumerable<ISupplierTileViewModel> FilteredSupplierViewModels { get; }
    ICommand ClearSearchTextCommand { get; }
    ICommand ConfirmSelectionCommand { get; }
}
