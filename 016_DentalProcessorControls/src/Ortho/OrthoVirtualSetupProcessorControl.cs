using System.Collections.Generic;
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
            var required = new List<ToothPart>();
            foreach (Tooth tooth in teeth ?? new List<Tooth>())
            {
                ToothPart model = tooth[ToothPartType.LibraryToothModel];
                if (model != null && tooth[type] == null)
                    required.Add(model);
            }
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
    }
}
