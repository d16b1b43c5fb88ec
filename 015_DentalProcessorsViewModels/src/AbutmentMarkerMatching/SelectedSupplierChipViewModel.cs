/*
 * Shows the selected supplier's name as chip text, taken from the library entry of its first child
 * config. Changes to SelectedSupplier on the filtering model raise a change for
 * DisplayInformation. The registration is dropped on unload.
 */
using DentalConfig.Services.FileSystem;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using System.Linq;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalConfig.ComponentModel;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public class SelectedSupplierChipViewModel : ViewModelWithModel<FilteringModel>, ISelectionChipViewModel
  {
    /// <summary>
    /// A null anywhere in the chain gives an empty string. An empty ChildConfigs also gives
    /// an empty string.
    /// </summary>
    public string DisplayInformation => this.ModelInternal.SelectedSupplier?.ChildConfigs?.FirstOrDefault()?.SelectedLibraryEntry?.Supplier ?? string.Empty;

    public bool CanBeDisabled => true;

    protected override void OnModelLoaded()
    {
      // Only reassigning SelectedSupplier triggers a refresh; edits inside the supplier's child
      // configs raise nothing here.
      this.ModelInternal.RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged(nameof(DisplayInformation)), nameof(this.ModelInternal.SelectedSupplier));
    }
    protected override void OnModelUnloaded(FilteringModel oldModel)
    {
      this.ModelInternal.UnRegisterPropertyChanged(this);
    }
  }
}
