/*
 * Checks a prescription form against the segmented teeth of a jaw and lets the user decide what to
 * do when they disagree. AreTeethInRxFormButNotInJaw finds teeth the form marks as present
 * (Residual or PreviouslyReconstructed) that have no segmented tooth. Its output list is meant to
 * be passed to ResolveTeethInRxFormButNotInJaw, which shows a translated two-choice dialog and
 * maps the choice to a resolution. The jaw, messaging service and translation provider are all
 * injected through the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.SolverenOrtho.Model;
using DentalProcessorControls.Ortho.Utils;


namespace DentalProcessorControls.Ortho.RxForm
{
    public class RxFormValidityCheck: IRxFormValidityCheck
    {
        private readonly IJaw _jaw;
        private readonly IUIMessagingService _messagingService;
        private readonly ITranslationProvider _translationProvider;

        public RxFormValidityCheck(IJaw jaw, IUIMessagingService messagingService, ITranslationProvider translationProvider)
        {
            _jaw = jaw;
            _messagingService = messagingService;
            _translationProvider = translationProvider;
        }

        /// <summary>
        /// Example: upper 11 Residual and 12 MissingOmit, lower 36 PreviouslyReconstructed,
        /// segmented teeth {11}; the form gives {11, 36}, the result is {36} and the method returns
        /// true.
        /// </summary>
        public bool AreTeethInRxFormButNotInJaw(DentalData.SolverenOrtho.Model.RxForm rxForm, out IReadOnlyList<int> teethInRxButNotInJaw)
        {
            var teethInJaw = Helper.GetSegmentedTeeth(_jaw);

            var teethNumbersInUpperRxButVisiblyHiddenInUi =
                from toothNumberToRxTooth in rxForm.SolverenArtRx.Jaw.Upper
                where RequiresSegmentedTooth(toothNumberToRxTooth.Value.ToothIntegrity)
                select toothNumberToRxTooth.Key;

            var teethNumbersInLowerRxButVisiblyHiddenInUi =
                from toothNumberToRxTooth in rxForm.SolverenArtRx.Jaw.Lower
                where RequiresSegmentedTooth(toothNumberToRxTooth.Value.ToothIntegrity)
                select toothNumberToRxTooth.Key;

            var teethInRx = teethNumbersInUpperRxButVisiblyHiddenInUi.Concat(teethNumbersInLowerRxButVisiblyHiddenInUi)
                .ToList();

            // Except also removes duplicates and keeps first-seen order, upper jaw before lower.
            teethInRxButNotInJaw = teethInRx.Except(teethInJaw).ToList();
            return teethInRxButNotInJaw.Count > 0;
        }

        /// <summary>
        /// Only these two states describe a tooth that is physically present, so only they need a
        /// segmented counterpart; missing or planned teeth are not checked.
        /// </summary>
        private static bool RequiresSegmentedTooth(ToothIntegrity integrity) =>
            integrity is ToothIntegrity.Residual or ToothIntegrity.PreviouslyReconstructed;


        public IRxFormValidityCheck.SelectedResolution ResolveTeethInRxFormButNotInJaw(IReadOnlyList<int> teethInRxButNotInJaw)
        {
            // Sorting works on a copy, so the caller's list is passed to the sorter unchanged.
            var teeth = new List<int>(teethInRxButNotInJaw);
            ToothSorter.SortTeethAlongJaw(teeth);

            var toothNumbers = teeth.Select(it => I18nProvider.GetToothNumberForDisplay(it)).ToList();
            // The comma-joined tooth list fills the inner message, which is then inserted into the
            // outer message.
            var teethString = _translationProvider.StringFormat(
                "DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification." +
                "InconsistencyFound.TeethInRxButNotInJaw",
                string.Join(", ", toothNumbers)
            );

            var message = _translationProvider.StringFormat(
                "DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification." +
                "InconsistencyFound",
                teethString
            );

            var cancelMbItem = new MultiMessageBoxItemData(
                _translationProvider["DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification."
                                     + "InconsistencyFound.Cancel.Title"],
                _translationProvider["DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification."
                                     + "InconsistencyFound.Cancel.Message"]
            );

            var ignoreInvalidMbItem = new MultiMessageBoxItemData(
                _translationProvider["DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification."
                                     + "InconsistencyFound.IgnoreInvalid.Title"],
                _translationProvider["DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification."
                                     + "InconsistencyFound.IgnoreInvalid.Message"]
            );

            // The order here sets the index the dialog returns; the checks below use IndexOf, so
            // reordering this list keeps the mapping correct.
            var mbItems = new List<MultiMessageBoxItemData>
            {
                ignoreInvalidMbItem,
                cancelMbItem
            };

            var choice = _messagingService.MultiMessageBoxShow(
                _translationProvider["DentalProcessorControls.Ortho.RxForm.CaseDescriptionView.Notification."
                                     + "InconsistencyFound.Title"],
                message,
                mbItems
            );

            if (choice == mbItems.IndexOf(ignoreInvalidMbItem))
            {
                return IRxFormValidityCheck.SelectedResolution.IgnoreInvalidTeeth;
            }

            // Any index other than the two buttons is treated as an error instead of being read as
            // a cancel.
            if (choice != mbItems.IndexOf(cancelMbItem))
            {
                throw new InvalidOperationException($"Unexpected user selection ({choice}).");
            }

            return IRxFormValidityCheck.SelectedResolution.CancelImport;
        }
    }
}
