/*
 * Backs one filter chip. Its label is change-notifying text held by the chip itself, while whether
 * it can be disabled is read from the wrapped filter model on each access.
 */
using DentalConfig.ViewModels;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using GalaSoft.MvvmLight;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public class ConfigFilterChipViewModel :
        ViewModelWithModel<IImplantConfigFilterModel>,
        IConfigFilterChipViewModel,
        IChipViewModel
    {
        private string? _displayName;

        public string DisplayInformation
        {
            get => _displayName ?? string.Empty;
            // Null is stored as given but read back as empty. SetProperty raises the change
            // notification.
            set => SetProperty(ref _displayName, value);
        }

        public bool CanBeDisabled => ModelInternal.CanBeDisabled;
    }
}
