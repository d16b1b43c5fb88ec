using System.Linq;
using DentalConfig.ComponentModel;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public partial class ToothSelectionViewModel
  {
    /// <summary>
    /// One entry per tooth of the main model. The current tooth and every selection that starts or
    /// ends are followed, so SelectedTooth and AnySelectionOngoing stay current.
    /// </summary>
    protected override void OnModelLoaded()
    {
      this.ComponentsForTeeth = this.ModelInternal.ImplantPartsSelectionForTeeth
        .Select(model => this.ViewModelWithModelFactory.CreateViewModel<IImplantPartsSelectionForToothViewModel>(model))
        .ToList();

      // The handler follows the current tooth, and each tooth's prosthetic and connection
      // selections as they start or end.
      this.ModelInternal.RegisterOnPropertyChanged(this, this.imselNotSelectedToothModifiedHandler, nameof(MarkerMatchingMainModel.ImplantPartsSelectionForCurrentTooth));
      foreach (var model in this.ModelInternal.ImplantPartsSelectionForTeeth)
      {
        model.ProstheticSelectionModel.RegisterOnPropertyChanged(this, this.imselPartModifiedHandler, nameof(ProstheticSelectionModel.IsSelectionOngoing));
        // For a tooth without a connection selection model, only the prosthetic selection is
        // followed.
        model.ImplantConnectionSelectionModel?.RegisterOnPropertyChanged(this, this.imselConnectionModifiedHandler, nameof(ImplantConnectionSelectionModel.IsSelectionOngoing));
      }

      // Both are raised once at the end, after the list is built and the handlers are registered.
      RaisePropertyChanged(nameof(this.ComponentsForTeeth));
      RaisePropertyChanged(nameof(this.SelectedTooth));
    }
  }
}
