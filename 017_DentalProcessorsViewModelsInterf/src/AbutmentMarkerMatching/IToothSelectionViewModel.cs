/*
 * Holds one implant parts selection view model per tooth, the selected tooth, and whether any
 * selection is ongoing.
 */
using System.Collections.Generic;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IToothSelectionViewModel : IViewModelWithModel
{
    IEnumerable<IImplantPartsSelectionForToothViewModel> ComponentsForTeeth { get; }
    IImplantPartsSelectionForToothViewModel SelectedTooth { get; set; }
    bool AnySelectionOngoing { get; }
}
