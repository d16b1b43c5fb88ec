using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// The overpress step. Other steps that change the parts an overpress crown is pressed over ask
    /// through it whether the overpress parts are updated along.
    /// </summary>
    public partial class OverPressProcessorControl
    {
        /// <summary>
        /// Asks whether the overpress crowns among the processor's applicable teeth are updated along
        /// with the changed parts. Returns null when the user cancels, the parts to update when the user
        /// agrees, and an empty list when there are none or the user declines.
        /// </summary>
        public static List<ToothPart> AskToUpdateOverpressQuestion(IProcessor processor)
        {
            var overpressParts = processor.ApplicableTeeth
                .Where(t => t.ReconstructionType == ReconstructionType.OverpressCrown)
                .Select(t => processor.GetPartToModify(t))
                .Where(p => p != null)
                .Distinct()
                .ToList();
            if (overpressParts.Count == 0)
            {
                return overpressParts;
            }

            var result = SolverenMessageBox.Show(ConfigBase.Translation["OverPressProcessorControl.UpdateOverpressQuestion"],
                ConfigBase.Translation["OverPressProcessorControl.UpdateOverpressQuestion.Title"],
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);
            if (result == MessageBoxResult.Cancel)
            {
                return null;
            }
            return result == MessageBoxResult.Yes ? overpressParts : new List<ToothPart>();
        }
    }
}
