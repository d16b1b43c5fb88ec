using DentalConfig;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.Ortho;
using DentalProcessors;
using DentalServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ErrorReporting = DentalConfig.ErrorReporting;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        public enum ReportType
        {
            SmileCreatorReport,
            OrthoPatientReport,
            OrthoDoctorReport,
            SingleToothInspector
        }

        public enum SelectedContent
        {
            None,
            Some,
            All,
        }

        public enum Theme
        {
            Light,
            Dark
        }

        // Repeat of UpdateSelectedPreviewsAsync: the copy built is ReportPageViewModel.PdfAndPreviewUpdates.cs's, which also builds the content
        // generator on first use.
#if false
        /// <summary>
        /// Refreshes the selected report previews. On first use it also renders images, checks the
        /// plan and builds the content generator, which later calls reuse.
        /// </summary>
        protected async Task UpdateSelectedPreviewsAsync(bool updateVisualSetupIfSuccessful)
        {
            using (var hg = new HourGlassHolder())
            {
                // While a load runs without valid ortho content, skip this call instead of
                // starting a second update.
                if (IsLoading && !IsOrthoContentValid)
                {
                    ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.UpdateSelectedPreviewsAsyncCalledWhileIsLoadingWithoutIsOrthoContentValidSoReturningEarly");
                    return;
                }

                // Keep the current model so the check after the await can tell whether it was
                // replaced in the meantime.
                var model = _model;
                if (model == null || _isCleanedUp || !IsActive)
                {
                    return;
                }

                // Mark the current change count as handled before any await. A change that arrives
                // during the update leaves the two numbers unequal.
                _reportUpdateDirtyNumberDone = _reportUpdateDirtyNumber;
                // This update runs now, so a pending debounced update is no longer needed.
                _updateDebounceTimer?.Stop();
                IsLoading = true;
                using (StartWaiting())
                {
                    if (_contentGenerator == null)
                    {
                        await GenerateRealisticRenderedImages();
                        // After the await, the step may have been cleaned up or given another
                        // model. Stop before building a generator for a stale model, and reset
                        // IsLoading here because this path ends now.
                        if (_isCleanedUp || model != _model || model == null)
                        {
                            IsLoading = false;
                            return;
                        }

                        DentalProcessorControls.Ortho.OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(model.Jaw, model.Jaw.Teeth, null, model.MainWindow, false, false, false, askIfAnalysisShouldBeRecalculated: false);
                        // We migth need to update the plan here if it is out of date and the steps are not executed
                        _contentGenerator = new ContentGenerator(model);
                        {
                            _contentGenerator.EnforceScreenshotClearColorAlphaToZero = !IsPlanningIDCurrent;
                        }

                        _contentGenerator.DeepCopySmileDesign(model);
                    }
                }

                if (_contentGenerator != null)
                {
                    // Report generation stays unavailable while the previews refresh.
                    IsGenerateReportAvailable = false;
                    await UpdateSelectedPreviewAsync(updateVisualSetupIfSuccessful);
                    BringSmileDesignViewToFront();
                }
            }
        }
#endif
    }
}
