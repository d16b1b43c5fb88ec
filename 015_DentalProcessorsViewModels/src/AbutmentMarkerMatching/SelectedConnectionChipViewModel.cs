/*
 * Builds the chip text for the selected implant connection from the filtering model, optionally
 * followed by the platform size. It watches the model's two selection properties so the displayed
 * text is re-read whenever either changes. It stops watching when the model is unloaded.
 */
using DentalConfig.Services.FileSystem;
using DentalConfig.ViewModels;
using DentalHelperLib;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalConfig.ComponentModel;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
  public class SelectedConnectionChipViewModel : ViewModelWithModel<FilteringModel>, ISelectionChipViewModel, IConfigFilterChipViewModel
  {
    public SelectedConnectionChipViewModel() { }

    /// <summary>
    /// For connection "A" and platform size "B" the result is "A B". With no size it is just "A".
    /// With no connection it is empty, even if a size is set.
    /// </summary>
    public string DisplayInformation {
      get {
        var prefix = this.ModelInternal.SelectedImplantConnection?.ConnectionDisplayName;
        if (prefix is null) return string.Empty;

        var postfix = this.ModelInternal.SelectedPlatformSize?.PlatformSizeDisplayName;
        if (postfix is null) return prefix;

        return prefix + " " + postfix;
      }
      // Assigned values are discarded; the text is always derived from the model.
      set { }
    }

    public bool CanBeDisabled => true;

    protected override void OnModelLoaded()
    {
      this.ModelInternal.RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged(nameof(DisplayInformation)), nameof(this.ModelInternal.SelectedImplantConnection), nameof(this.ModelInternal.SelectedPlatformSize));
    }
    protected override void OnModelUnloaded(FilteringModel oldModel)
    {
      // Removes this view model's handlers from ModelInternal so the chip no longer reacts to
      // model changes.
      this.ModelInternal.UnRegisterPropertyChanged(this);
    }
  }
}
