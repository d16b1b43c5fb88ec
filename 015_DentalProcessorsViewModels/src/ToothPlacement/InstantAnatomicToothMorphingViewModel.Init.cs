using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.MinThickness;

namespace DentalProcessors.ViewModels.ToothPlacement
{
    internal abstract partial class InstantAnatomicToothMorphingViewModel
    {
        /// <summary>
        /// Prepares the acting parts (valid metadata, a first backup to return to), loads the
        /// articulator and min thickness view models for them, hands the chosen options to the
        /// helper and applies them. False when the parts' metadata cannot be made valid.
        /// </summary>
        private async Task<bool> OnTheFlyInstantMorphingHelper_InitAndActuate(IAutoArticulatorProcessor? usedAutoArticulatorProcessor)
        {
            if (!OnTheFlyInstantMorphingHelper_CheckUpdateMetadataToBeValid(_actingParts))
                return false;

            foreach (var tp in _actingParts)
            {
                // The first backup id is kept, so switching the options off returns to the part
                // as it was loaded.
                if (!_initialBackupIds.ContainsKey(tp))
                {
                    if (tp.BackupCurrentID < 0)
                        tp.Backup_StoreData();
                    _initialBackupIds[tp] = tp.BackupCurrentID;
                }

                tp.Backup_OnBackupStoreDataBeforeEvent -= ToothPart_OnBackupStoreDataBeforeEvent;
                tp.Backup_OnBackupStoreDataBeforeEvent += ToothPart_OnBackupStoreDataBeforeEvent;
            }

            AutoArticulatorViewModel.PropertyChanged -= AutoArticulatorViewModel_PropertyChanged;
            await AutoArticulatorViewModel.LoadAsync(new AutoArticulatorModel(_actingParts.FirstOrDefault(), AwaitHelper,
                usedAutoArticulatorProcessor, usedAutoArticulatorProcessor != null));
            AutoArticulatorViewModel.PropertyChanged += AutoArticulatorViewModel_PropertyChanged;

            if (ConfigService.MinThicknessSpecialHandlingEnabled)
            {
                MinThicknessSpecialHandlingViewModel.MinThicknessChanged -= MinThicknessSpecialHandlingViewModel_MinThicknessChanged;
                await MinThicknessSpecialHandlingViewModel.LoadAsync(new MinThicknessSpecialHandlingModel(
                    _actingParts.Select(tp => tp.Tooth).Where(t => t != null).Distinct().ToList(), null, AwaitHelper, true));
                MinThicknessSpecialHandlingViewModel.MinThicknessChanged += MinThicknessSpecialHandlingViewModel_MinThicknessChanged;
            }

            OnTheFlyInstantMorphingHelper_Update_UI_AccordingToInit(_actingParts);
            OnTheFlySetOptionsFromViewModel();
            OnTheFlyInstantMorphingHelper_VirtualImprints_Update();
            OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();

            OnPropertyChanged(nameof(IsLoaded));
            OnPropertyChanged(nameof(OptionsEnabled));
            OnPropertyChanged(nameof(DynamicOcclusionCurrentlyPossible));
            return true;
        }
    }
}
