/*
 * Checks whether every tooth in the bridge that holds a given tooth already has a bottoms part.
 * The five public variants differ only in the two flags they pass to one private check. One flag
 * first requires library teeth to be loaded, and the other also requires adaptation data. The
 * part-based variants use the part's tooth. The injected tooth-model service answers both the
 * library-loading test and the pontic test.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.ToothPlacement;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.Services
{
    internal class CrownAndBridgeInfoService : ICrownAndBridgeInfoService
    {
        private ILoadToothModelService LoadToothModelService_;

        public CrownAndBridgeInfoService(ILoadToothModelService LoadToothModelService)
        {
            LoadToothModelService_ = LoadToothModelService;
        }

        public bool IsToothInBridgeWithBottomsDoneAlready(Tooth tooth)
        {
            return IsToothInBridgeWithBottomsDoneAlreadyInternal(tooth, false, false);
        }

        public bool IsToothInBridgeWithBottomsDoneAlreadyAndAllTeethLoaded(Tooth tooth)
        {
            return IsToothInBridgeWithBottomsDoneAlreadyInternal(tooth, true, false);
        }

        public bool IsPartInBridgeWithBottomsDoneAlready(ToothPart toothPart)
        {
            return IsToothInBridgeWithBottomsDoneAlreadyInternal(toothPart?.Tooth, false, false);
        }

        public bool IsPartInBridgeWithBottomsDoneAlreadyAndAllTeethLoaded(ToothPart toothPart)
        {
            return IsToothInBridgeWithBottomsDoneAlreadyInternal(toothPart?.Tooth, true, false);
        }

        public bool IsPartInBridgeWithBottomsDoneAlreadyAndAllTeethLoadedButNotAdapted(ToothPart toothPart)
        {
            return IsToothInBridgeWithBottomsDoneAlreadyInternal(toothPart?.Tooth, true, true);
        }

        private bool IsToothInBridgeWithBottomsDoneAlreadyInternal(Tooth tooth, bool checkForMissingLibraryTeeth, bool checkForAdaptationNotDone)
        {
            List<Tooth> bridge;
            // A null tooth, or one for which FindBridge returns null or an empty list, counts as
            // not in a bridge. The assignment inside the condition keeps the bridge for the later
            // steps.
            if (tooth == null || ((bridge = ToothSorter.FindBridge(tooth, false))?.Count ?? 0) == 0)
                return false;

            // While library teeth still need loading, the answer is false and no parts are
            // inspected.
            if (checkForMissingLibraryTeeth && LoadToothModelService_.NeedToLoadLibraryTeeth(bridge))
                return false;

            // && binds tighter than ||, so a pontic passes whatever parts it has. For example, a
            // three-unit bridge with a pontic in the middle passes once both outer teeth have
            // bottoms, and also adaptation data if that flag is set.
            return bridge.All(bridgeTooth => bridgeTooth.GetPartByType(ToothPartTypeCollection.Bottoms) != null
                && (!checkForAdaptationNotDone || bridgeTooth.GetPartByType(ToothPartType.AdaptationData) != null)
                || LoadToothModelService_.IsPontic(bridgeTooth));
        }
    }
}
