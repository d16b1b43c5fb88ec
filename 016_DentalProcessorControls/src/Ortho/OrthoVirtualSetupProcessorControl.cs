using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// The ortho virtual setup's control: the creation of the restorative tooth models an ortho plan works with, which the
    /// placement controls call.
    /// </summary>
    public partial class OrthoVirtualSetupProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Creates the restorative tooth model of each tooth that has none yet: a copy of its library tooth model, as the ortho
        /// plan's restorative model (forOrthoPlan) or as the restorative model before its adaptation. With askUser the user is
        /// asked first, and a "no" creates none. Returns the created models by the part each was copied from.
        /// </summary>
        public static Dictionary<ToothPart, ToothPart> CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(Jaw jaw, List<Tooth> teeth, bool forOrthoPlan, Window owner, bool askUser)
        {
            var result = new Dictionary<ToothPart, ToothPart>();
            ToothPartType type = forOrthoPlan ? ToothPartType.OrthoPlanRestorativeToothModel : ToothPartType.RestorativeToothModelBeforeAdaptation;
            List<ToothPart> required = AreCreateOrthoRestorativePlanToothModelCopiesRequired(jaw, teeth, false, forOrthoPlan);
            if (required.Count == 0)
                return result;
            if (askUser && SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("Ortho.GenerateOrthoRestorativeToothModelQuestion", ToothPart.GenerateUserConsolidatedReadableStringForListOfToothParts(required, "\n", null, true, false)),
                    ConfigBase.Translation["Ortho.GenerateOrthoRestorativeToothModelResultInfo.Title"], MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return result;
            foreach (ToothPart model in required)
            {
                var restorative = new ToothPart(type, model.Scene);
                restorative.CopyMeshFrom(model);
                model.Tooth.AddPart(restorative);
                result[model] = restorative;
            }
            return result;
        }

        /// <summary>
        /// The library tooth models of the teeth whose restorative tooth model (of the ortho plan with addOrtho, else the one
        /// before adaptation) is still to be copied; addOccToServer changes nothing here.
        /// </summary>
        public static List<ToothPart> AreCreateOrthoRestorativePlanToothModelCopiesRequired(Jaw jaw, List<Tooth> teeth, bool addOccToServer, bool addOrtho)
        {
            ToothPartType type = addOrtho ? ToothPartType.OrthoPlanRestorativeToothModel : ToothPartType.RestorativeToothModelBeforeAdaptation;
            return (teeth ?? new List<Tooth>()).Where(t => t[ToothPartType.LibraryToothModel] != null && t[type] == null).Select(t => t[ToothPartType.LibraryToothModel]).ToList();
        }

        /// <summary>
        /// The report's form: creates the ortho plan's restorative tooth models of the teeth (of toothOfInterest only when given)
        /// without asking; the plan id, the analysis and the other choices of the host's plan dialog are not part of it.
        /// </summary>
        public static Dictionary<ToothPart, ToothPart> CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(Jaw jaw, List<Tooth> teeth, Tooth toothOfInterest, Window owner,
            bool forceNewPlan = false, bool hideRapidCEDerivedFrom = false, bool allowEditingPlanId = false, Action<DentalData.Midas.PlanningId> onPlanIdInput = null,
            bool dontCreateNewPlanIfDerivedFromLocalIsCorrect = false, DentalServices.ServiceRequestReason serviceRequestReason = null, bool askIfAnalysisShouldBeRecalculated = true)
            => CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(jaw, toothOfInterest != null ? new List<Tooth> { toothOfInterest } : teeth, true, owner, false);
    }
}
