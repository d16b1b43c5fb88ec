using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The thimble crown next step choices other steps offer.
    /// </summary>
    public partial class ThimbleCrownSelectNextStepProcessorControl
    {
        /// <summary>
        /// Asks whether the gingiva is adapted so the thimble crowns can be inserted, as the freeform step asks before its
        /// accept: only while a part to modify is still to be asked (its flag at or below the limit the setting gives);
        /// every part is then marked asked, and on yes the thimble and gencontour parts are adapted and marked done.
        /// </summary>
        public static void AskThimbleCrownGingivaAdaptToCrownsQuestionAnswer(IProcessorControl ctrl)
        {
            const string doneKey = "AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone";
            var parts = ctrl.Processor?.GetAllPartsToModify(true);
            int limit = Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser <= 1 ? -1 : 0;
            if (parts == null || Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser <= 0 || !parts.Any(tp => tp.GetMeshData_Int(doneKey).GetValueOrDefault(-1) <= limit))
                return;
            var answer = SolverenMessageBox.Show(ConfigBase.Translation["GingivaAdaptToThimbleCrownQuestion"], ctrl.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            parts.ForEach(tp => tp.SetMeshData_Int(doneKey, 0));
            if (answer != MessageBoxResult.Yes)
                return;
            using var watchDog = new AsyncOperationWatchDog();
            foreach (var p in parts.Where(p => p.PartType == ToothPartType.GencontourProsthesis || p.PartType == ToothPartType.ThimbleProsthesis))
            {
                p.Backup_StoreData(true);
                FreeformVirtualWaxUpBaseProcessor.AdaptGingivaToAllowInsertionOfPossibleThimbleCrownParts(p, watchDog);
                p.SetMeshData_Int(doneKey, 1);
                p.Backup_StoreData(true);
            }
        }

        /// <summary>
        /// The reconstruction types of a thimble crown.
        /// </summary>
        internal static readonly ReconstructionType[] ThimbleCrownTypes =
        {
            ReconstructionType.ThimbleCrown, ReconstructionType.ThimbleCrownForAbutmentTi, ReconstructionType.ThimbleCrownForAbutmentZirkon,
            ReconstructionType.ThimbleCrownForAbutmentTiCutback, ReconstructionType.ThimbleCrownForAbutmentZirkonCutback,
            ReconstructionType.ThimbleCrownForAbutmentTiBase, ReconstructionType.ThimbleCrownForAbutmentZirkonBase,
        };

        /// <summary>
        /// The thimble crown teeth of the jaw whose thimble crown is still to be designed (none is loaded for them yet).
        /// </summary>
        public static List<Tooth> ThimbleCrownTeethToDesign(Jaw jaw)
            => jaw == null ? new List<Tooth>() : jaw.Teeth.Where(t => ThimbleCrownTypes.Contains(t.ReconstructionType) && LoadToothmodelProcessor.GetPrereducedThimbleCrownIfLoaded(t) == null).ToList();

        /// <summary>
        /// Accepting with the thimble crowns to be designed now: their design step, loading the thimble crown models, follows
        /// (true); with no thimble crown left to design the control stays open (false).
        /// </summary>
        public static bool HandleAcceptWithDesignThimbleNowCase(IProcessorControl ctrl)
        {
            if (ThimbleCrownTeethToDesign(ctrl.GetJaw()).Count == 0)
            {
                SolverenNotification.Show(ConfigBase.Translation["PleaseSelectAnOptionToContinue"], ctrl.Title, MessageBoxImage.Asterisk, true);
                return false;
            }
            ctrl.NextProcessorOverride = typeof(LoadToothmodelProcessor);
            return true;
        }
    }
}
