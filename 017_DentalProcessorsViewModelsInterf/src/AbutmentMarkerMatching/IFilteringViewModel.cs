/*
 * Filters prosthetic components along four dimensions: component type, connection geometry,
 * screw-channel angulation and part angulation. Each dimension has its option list, the selected
 * option and a translation key for the description of that selection. One command clears all
 * filters at once.
 */
using DentalProcessors.ViewModels.Interface.Selection;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IFilteringViewModel : IViewModelWithModel
{
    /// <summary>
    /// Options are IFilterOptionViewModel items, which can include an AnyFilterOptionViewModel
    /// entry that carries only name and description keys and no model.
    /// </summary>
    IEnumerable<IFilterOptionViewModel> ProstheticComponentTypes { get; }
    IFilterOptionViewModel SelectedProstheticComponentType {get;set;}
    string SelectedProstheticComponentTypeDescriptionTranslationKey
    {
        get;
    }
    IEnumerable<IFilterOptionViewModel> ConnectionGeometryTypes { get;}
    IFilterOptionViewModel SelectedConnectionGeometryType { get;set;}
    string SelectedConnectionGeometryTypeDescriptionTranslationKey
    {
        get;
    }
    IEnumerable<IFilterOptionViewModel> ScrewChannelAngulationTypes { get;}
    IFilterOptionViewModel SelectedScrewChannelAngulationType { get;set;}
    string SelectedScrewChannelAngulationTypeDescriptionTranslationKey
    {
        get;
    }
    /// <summary>
    /// Only the part-angulation filter has its own switch for whether it can be used; the other
    /// three have none.
    /// </summary>
    bool EnablePartAngulationFilter { get;  }
    IEnumerable<IFilterOptionViewModel> PartAngulations { get; }
    IFilterOptionViewModel SelectedPartAngulation { get;set;}
    string SelectedPartAngulationDescriptionTranslationKey
    {
        get;
    }
    ICommand ClearAllFiltersCommand { get; }
}
