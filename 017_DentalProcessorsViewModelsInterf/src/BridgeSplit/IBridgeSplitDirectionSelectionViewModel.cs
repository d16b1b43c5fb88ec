/*
 * Sets a bridge's insertion direction. Commands set the axis to the default, from the current view
 * or from a tooth, and flags gate the default and from-view choices. Stump teeth are listed with
 * legend colors, with a flag for each jaw that has teeth.
 */
using DentalConfig.ViewModels;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessors.ViewModels.Interface.BridgeSplit;

public interface IBridgeSplitDirectionSelectionViewModel : IViewModelWithModel
{
    ICommand SetDefaultAxisCommand { get; }
    ICommand SetAxisFromViewCommand { get; }
    ICommand SetAxisFromToothCommand { get; }
    bool IsSetFromViewEnabled { get; }
    IEnumerable<IToothWithLegendViewModel> StumpTeeth { get; }
    string NotSelectableColorKey { get; }
    bool HasUpperJawTeeth { get; }
    bool HasLowerJawTeeth { get; }
    bool CanSetInsertionDirectionToDefault { get; }
    int NumberOfParameterlessSetInsertionMethods { get; }
}
