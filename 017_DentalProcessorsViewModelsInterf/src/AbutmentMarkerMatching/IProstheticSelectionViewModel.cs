/*
 * Prosthetic selection for one tooth. On top of the shared product selection it offers component
 * types and subtypes with one of each selected, a favorites toggle and a subtype flag. It also
 * holds the filtering and library info view models.
 */
using System.Collections.Generic;
using DentalConfig.ViewModels;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IProstheticSelectionViewModel :
    ISingleToothProductSelectionViewModel, IViewModelWithModel
{
    IFilteringViewModel FilteringViewModel { get; }
    ILibraryInfoViewModel LibraryInfoViewModel { get; }

    IEnumerable<IComponentSubTypeViewModel> ProstheticSubTypes { get; }
    IEnumerable<IComponentTypeViewModel> ProstheticTypes { get; }
    IComponentSubTypeViewModel SelectedProstheticSubType { get;set; }
    IComponentTypeViewModel SelectedProstheticType { get; set; }
    bool ShowOnlyFavorites { get; set; }
    bool HasSubtypes { get;}
}
