/*
 * Declares the service around MarkerMatchingMainModel: Create builds one from teeth, a
 * connection-selection flag and all implant configs. Most other members take that model back as an
 * argument to query or update it, so callers keep the instance Create returns; one checks a single
 * tooth against a single config.
 */
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using System.Collections.Generic;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IMarkerMatchingMainModelService
    {
        /// <summary>
        /// Uses the same flag and config arguments that
        /// IImplantPartsSelectionForToothModelFactoryService.CreateModel takes for a single tooth.
        /// </summary>
        MarkerMatchingMainModel Create(IEnumerable<Tooth> teeth, bool withConnectionSelection, IEnumerable<ImplantConfig> allImplantConfigs);

        bool AreDesignedPartsCompatibleWithProstheticSelection(Tooth tooth, ImplantConfig implantConfig);

        bool IsComplete(MarkerMatchingMainModel mainModel);

        void TriggerNextSubModelBlockingCompletionOf(MarkerMatchingMainModel mainModel);

        void SetSubModelsForCurrentToothTo(Tooth tooth, MarkerMatchingMainModel mainModel);

        IEnumerable<Tooth> GetTeethWithCompleteSelectionButIncompleteMatching(MarkerMatchingMainModel mainModel);
    }
}
