/*
 * Opens the RX form as a tool window in the CAD window, fills it from a deep copy of the jaw's
 * stored RX form data, and on apply writes the edited values back to the jaw's teeth and to its
 * form data model. Initialize must run first, because opening, applying and
 * SetToothMovableInRxForm all use the CAD window and jaw it stores. Setting IsRxFormOpen drives
 * opening and closing. Closing the tool window raises its Closed event, and OnRxFormClosed then
 * resets the flag and removes every handler that OpenRxForm added. Apply and cancel close the
 * window without asking, while setting the property to false asks the view to confirm first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.SolverenOrtho;
using DentalData.SolverenOrtho.Model;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Ortho.RxForm;
using DentalProcessorControls.Ortho.Utils;
using DentalServices.Application;

namespace DentalProcessorControls.Ortho
{
    /// <inheritdoc />
    /// <summary>
    /// Manages the read/write transaction between the RX Form and the CAD engine.
    /// Handles loading and storing <see cref="T:DentalData.SolverenOrtho.Model.RxForm" />.
    /// </summary>
    public class RxFormAdapter : NotifyProperty, IDisposable
    {
        /// <summary>
        /// Host window for the RX form tool window; it is null until Initialize runs.
        /// </summary>
        private DentalCADWindow? _cadWindow;
        /// <summary>
        /// Read through the open view's DataContext, so it is null whenever no view is open; the
        /// public methods therefore use ?. on it.
        /// </summary>
        private CaseDescriptionViewModel? CaseDescriptionViewModel => _caseDescriptionView?.DataContext as CaseDescriptionViewModel;
        private IJaw? _jaw;
        /// <summary>
        /// Non-null only while the form is open; OpenRxForm uses it as its guard and OnRxFormClosed
        /// clears it.
        /// </summary>
        private DentalToolWindow? _caseDescriptionToolWindow;
        private CaseDescriptionView? _caseDescriptionView;
        /// <summary>
        /// Backing flag that is sometimes written directly, without the setter, so that resetting
        /// it does not start another open or close.
        /// </summary>
        private bool _isRxFormOpen;

        public void Initialize(DentalCADWindow cadWindow, IJaw jaw)
        {
            _cadWindow = cadWindow;
            _jaw = jaw;
        }

        public bool IsRxFormOpen
        {
            get => _isRxFormOpen;
            set
            {
                // Assigning the current value does nothing, so a repeated true cannot open a
                // second window.
                if (_isRxFormOpen == value)
                {
                    return;
                }

                if (value)
                {
                    // The flag is raised and announced before opening, so that a failed load
                    // inside OpenRxForm can lower it and notify again.
                    _isRxFormOpen = true;
                    NotifyPropertyChanged(nameof(IsRxFormOpen));
                    OpenRxForm();
                }
                else
                {
                    // The flag is not cleared here. It changes only in OnRxFormClosed once the
                    // window really closes, so a declined confirmation leaves it true.
                    CloseRxFormWithWarning();
                }
            }
        }

        private void OpenRxForm()
        {
            // A form that is already open is never opened twice.
            if (_caseDescriptionToolWindow != null) return;

            var rxFormValidityChange = new RxFormValidityCheck(_jaw, new UIWindowsMessagingService(), ConfigBase.Translation);
            var caseDescriptionViewModel = new CaseDescriptionViewModel(
                Helper.GetMissingTeeth(_jaw),
                rxFormValidityChange
            );

            // A false result means the user cancelled the import of unknown teeth. The toggle is
            // reset and no view or window is created.
            if (!TryLoadDataIntoRxForm(caseDescriptionViewModel, _jaw!))
            {
                _isRxFormOpen = false;
                NotifyPropertyChanged(nameof(IsRxFormOpen));
                return;
            }

            _caseDescriptionView = new CaseDescriptionView(caseDescriptionViewModel);
            _caseDescriptionToolWindow = _cadWindow!.OpenToolWindow(_caseDescriptionView);
            // Each subscription added here is removed in OnRxFormClosed.
            _caseDescriptionToolWindow.Closed += OnRxFormClosed;

            // The view must exist before this point, because the property reads the view model
            // from the view's DataContext.
            CaseDescriptionViewModel!.OnApply += ApplyRxForm;
            CaseDescriptionViewModel!.OnCancel += CloseRxFormWithoutWarning;
        }

        /// <summary>
        /// Returns false only when the user picks CancelImport for teeth that are in the form but
        /// not in the jaw. On first use it creates the jaw's form data model, seeded with the jaw's
        /// construction parameters. The view model gets a deep copy, so edits in the view leave the
        /// jaw's stored model untouched until ApplyRxForm overwrites it. Being static, it can be
        /// used without an adapter instance.
        /// </summary>
        public static bool TryLoadDataIntoRxForm(CaseDescriptionViewModel rxFormViewModel, IJaw jaw)
        {
            if (jaw.RxFormDataModel == null)
            {
                jaw.RxFormDataModel = new RxFormDataModel();
                jaw.RxFormDataModel.AddConstructionParamData(jaw);
                ErrorReporting.AddSessionEvent("DentalProcessorControls.Ortho.RxFormAdapter.TryLoadDataIntoRxForm.RxFormDataModelCreated");
            }

            var rxForm = jaw.RxFormDataModel.DeepCopy();
            // This function is in a static context, that's why a new RxFormValidityCheck is instantiated.
            var rxFormValidityChange = new RxFormValidityCheck(jaw, new UIWindowsMessagingService(), ConfigBase.Translation);

            // Stays empty when every tooth in the form also exists in the jaw.
            var unknownTeethToDelete = new System.Collections.Generic.List<int>();
            if (rxFormValidityChange.AreTeethInRxFormButNotInJaw(rxForm, out var unknownTeeth))
            {
                ErrorReporting.AddSessionEvent($"DentalProcessorControls.Ortho.RxFormAdapter.TryLoadDataIntoRxForm.TeethInRxFormButNotInJaw({string.Join<int>(", ", unknownTeeth)})");
                // CancelImport counts as abort. Any other result hands the unknown teeth
                // to the view model for deletion.
                if (rxFormValidityChange.ResolveTeethInRxFormButNotInJaw(unknownTeeth) == IRxFormValidityCheck.SelectedResolution.CancelImport)
                {
                    // Aborting. We leave.
                    return false;
                }
                unknownTeethToDelete.AddRange(unknownTeeth);
            }

            // Recomputes the automatic gap for every tooth of both jaws from the matching jaw
            // tooth. A user-set gap is kept, and only the others take the automatic value.
            foreach (var rxTooth in rxForm.SolverenArtRx.Jaw.Lower.Concat(rxForm.SolverenArtRx.Jaw.Upper))
            {
                // Inject latest calculations to display the (non-user-defined) current gap setting correctly.
                rxTooth.Value.GapModeSettings.AutomaticGapSize = GapService.GetOrthoGapDistance(
                    rxTooth.Value.GapModeSettings.SelectedMode,
                    jaw.Teeth.FirstOrDefault(tooth => tooth.ToothNumber == rxTooth.Key));
                if (!rxTooth.Value.GapModeSettings.IsGapSizeSetByUser)
                {
                    rxTooth.Value.GapModeSettings.GapSize = rxTooth.Value.GapModeSettings.AutomaticGapSize;
                }
            }

            // Data is loaded first; afterwards the teeth that the alignment engine stored in the
            // copy treats as unmovable are marked.
            rxFormViewModel.LoadData(rxForm, unknownTeethToDelete);
            rxFormViewModel.SetUnmovableTeethByEngine(rxForm.SolverenArtRx.General.AlignmentEngine);
            return true;
        }

        /// <summary>
        /// Marks a tooth movable both in the jaw's stored form and in the open view model, if one
        /// exists. A null from IsUpperNumber is treated as lower. If the tooth is not in the stored
        /// dictionary, only the view model is updated. The jaw must already hold a form data model.
        /// </summary>
        public void SetToothMovableInRxForm(int toothNumber)
        {
            RxTooth? tooth;
            if (Tooth.IsUpperNumber(toothNumber) ?? false)
            {
                _jaw!.RxFormDataModel!.RxForm.SolverenArtRx.Jaw.Upper.TryGetValue(toothNumber, out tooth);
            }
            else
            {
                _jaw!.RxFormDataModel!.RxForm.SolverenArtRx.Jaw.Lower.TryGetValue(toothNumber, out tooth);
            }

            if (tooth != null)
            {
                tooth.Unmovable = false;
            }

            CaseDescriptionViewModel?.SetToothMovable(toothNumber);
        }

        /// <summary>
        /// Does nothing when no form is open.
        /// </summary>
        public void SetUnmovableTeethByEngine(ToothAlignmentEngine engine)
        {
            CaseDescriptionViewModel?.SetUnmovableTeethByEngine(engine);
        }

        /// <summary>
        /// For each tooth in the view model that also exists in the jaw, sets the attachment
        /// restriction and movability construction parameters and maps tooth integrity to a
        /// reconstruction type. It then overwrites the stored form with the view's data and closes
        /// without confirmation.
        /// </summary>
        private void ApplyRxForm()
        {
            if (CaseDescriptionViewModel == null) {
                return;
            }

            var rxForm = CaseDescriptionViewModel.LoadedData;

            foreach (var rxTooth in CaseDescriptionViewModel.UpperJawTeeth.Concat(CaseDescriptionViewModel.LowerJawTeeth))
            {
                var tooth = _jaw?[rxTooth.ToothNumber];
                // Teeth that are not in the jaw are skipped.
                if (tooth == null) continue;

                tooth.SetConstructionParamAsEnum(
                    ConstructionParam.AlignerOrthoToothAllowAlignmentAttachments,
                    rxTooth.Attachment ? ToothAlignmentAttachmentRestrictionMode.NotRestricted : ToothAlignmentAttachmentRestrictionMode.RemoveAttachments
                );

                tooth.SetConstructionParamAsEnum(
                    ConstructionParam.AlignerOrthoMovableTeethMode,
                    rxTooth.Unmovable ? OrthoMoveableToothMode.NotMoveable : OrthoMoveableToothMode.Moveable
                );

                // For example, CrownMissing becomes NewManufactured; an integrity value not listed
                // keeps the tooth's current type.
                tooth.ReconstructionType = rxTooth.ToothIntegrity switch
                {
                    ToothIntegrity.Sound => ReconstructionType.NoReconstruction,
                    ToothIntegrity.CrownMissing => ReconstructionType.NewManufactured,
                    ToothIntegrity.CrownAndRootMissing => ReconstructionType.NewManufacturedWithImplant,
                    ToothIntegrity.RootMissing => ReconstructionType.NewManufacturedWithPostAndCore,
                    ToothIntegrity.Missing => ReconstructionType.RetainDistalAndMesialContact,
                    _ => tooth.ReconstructionType
                };
            }

            // The stored form is overwritten only after every tooth has been updated; closing then
            // runs the cleanup in OnRxFormClosed.
            _jaw?.RxFormDataModel?.OverwriteFormByValueCompletely(rxForm);
            CloseRxFormWithoutWarning();
        }

        /// <summary>
        /// Resets the state after the tool window closes, however the close was started, so the
        /// next open builds a fresh view and view model.
        /// </summary>
        private void OnRxFormClosed(object? sender, EventArgs e)
        {
            _isRxFormOpen = false;
            NotifyPropertyChanged(nameof(IsRxFormOpen));

            if (_caseDescriptionToolWindow != null)
            {
                _caseDescriptionToolWindow.Closed -= OnRxFormClosed;
            }

            // These must run before the view field is cleared, because the property reads the view
            // model from the view.
            CaseDescriptionViewModel!.OnApply -= ApplyRxForm;
            CaseDescriptionViewModel!.OnCancel -= CloseRxFormWithoutWarning;

            _caseDescriptionToolWindow = null;
            _caseDescriptionView = null;
        }

        private void CloseRxFormWithoutWarning()
        {
            // This closing event calls the event function to clean up the rx form.
            // This means that the event, unsubscribes to the RX Form functions.
            _caseDescriptionToolWindow?.Close();
        }

        /// <summary>
        /// With no open window this does nothing. The window closes only if the view confirms, so
        /// declining keeps the form and its edits open.
        /// </summary>
        private void CloseRxFormWithWarning()
        {
            if (_caseDescriptionToolWindow == null) return;
            if (_caseDescriptionView == null || !_caseDescriptionView.ConfirmClosing()) return;
            _caseDescriptionToolWindow?.Close();
        }

        /// <summary>
        /// Closes without confirmation; the Closed handler then removes the subscriptions.
        /// </summary>
        public void Dispose() => CloseRxFormWithoutWarning();
    }

}
