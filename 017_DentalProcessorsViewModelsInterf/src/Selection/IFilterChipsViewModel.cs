/*
 * Active filter chips in an observable collection, with commands to delete one chip or reset all
 * and a flag for whether a reset is possible.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.Selection;

public interface IFilterChipsViewModel : IViewModelWithModel
{
    ObservableCollection<IChipViewModel> ActiveChips { get; }
    bool CanReset { get; }
    ICommand DeleteFilterChipCommand { get; }
    ICommand ResetAllChipsCommand { get; }
}
