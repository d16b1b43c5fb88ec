/*
 * Shows the display name of the filtering model's selected implant supplier as chip text, or an
 * empty string when none is selected. A change to SelectedImplantSupplier raises a change for
 * DisplayInformation so bound views refresh. The handler is removed again when the model is
 * unloaded.
 */
using DentalConfig.Services.FileSystem;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalConfig.ComponentModel;
using System.ComponentModel;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public class SelectedImplantSupplierChipViewModel : ViewModelWithModel<FilteringModel>, ISelectionChipViewModel
  {

    public string DisplayInformation => this.ModelInternal.SelectedImplantSupplier?.DisplayName ?? string.Empty;

    public bool CanBeDisabled => true;

    protected override void OnModelLoaded()
    {
      // The lambda ignores its arguments; any change to the listed property just triggers a
      // re-read of DisplayInformation.
      this.ModelInternal.RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged(nameof(DisplayInformation)), nameof(this.ModelInternal.SelectedImplantSupplier));
    }
    protected override void OnModelUnloaded(FilteringModel oldModel)
    {
      this.ModelInternal.UnRegisterPropertyChanged(this);
    }

  }
}
