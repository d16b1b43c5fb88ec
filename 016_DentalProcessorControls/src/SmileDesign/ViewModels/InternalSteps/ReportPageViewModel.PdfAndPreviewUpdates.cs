/*
 * Builds the report page previews for this wizard step and prints them to PDF files. Preview
 * requests go through UpdateSelectedPreviewFireAndForget or
 * UpdateSelectedPreviewOrButtonStateAsync. These either only refresh IsGenerateReportAvailable, or
 * lead, directly, through a dispatcher post or through the debounce timer, to
 * UpdateSelectedPreviewsAsync. That method uses the shared _updateEventId and
 * _reportUpdateDirtyNumber counters to drop stale runs, may create ortho screenshots and set up
 * the visualization, and then has UpdateReportPages build and publish three page collections.
 * PrintPdfPages lays out pages when needed and prints them, and OpenPdfFileAsync prints if needed
 * and opens the results. Cleanup stops the timer and releases the generator and pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using DentalProcessors;
using DentalServices.VisualizationServices.Adapters;
using Page = DentalProcessorControls.SmileDesign.Views.Report.Page;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Returns the path of the written PDF, or null when there is no jaw, no pages, or any step
        /// inside the try throws; failures are shown in a message box rather than rethrown.
        /// </summary>
        private string PrintPdfPages(ObservableCollection<Page> pages, string inputFileName, ReportType reportType)
        {
            // The popup is closed before any early return, so it closes even when nothing is
            // printed.
            IsPrintAndExportPopupOpen = false;

            // The holder is disposed on every exit path, including the early return and the catch
            // block.
            using (new HourGlassHolder())
            {
                Jaw jaw = _model?.Jaw;

                if (jaw is null || pages is null || !pages.Any())
                {
                    return null;
                }

                // Pages that are not in a visual tree or were never measured (DesiredSize of zero
                // by zero) have no layout yet, so each is measured, arranged and updated at the
                // oriented paper size before pagination.
                if (VisualTreeHelper.GetParent(pages.First()) is null
                    || pages.First().DesiredSize == new Size())
                {
                    PaperSettings paperSettings = GetPaperSettings(reportType);
                    foreach (Page pageUiElement in pages)
                    {
                        pageUiElement.Measure(new Size(paperSettings.OrientedSize.Width, paperSettings.OrientedSize.Height));
                        pageUiElement.Arrange(new Rect(0, 0, paperSettings.OrientedSize.Width, paperSettings.OrientedSize.Height));
                        pageUiElement.UpdateLayout();
                    }
                }

                // The default name is ProjectName, then the report-type infix, then the current
                // time formatted yyyy-MM-dd-HH-mm-ss with the invariant culture, so digits and
                // separators do not depend on the user's locale.
                var reportTypeText = GenerateFileNameText(reportType);
                var defaultFileName = jaw.ProjectName + reportTypeText +
                                      DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss",
                                          CultureInfo.InvariantCulture);

                // Only an exact empty string selects the default path in the project directory;
                // any other value is used as given.
                string pdfFileName = inputFileName == ""
                    ? jaw.ProjectDir + "\\" + defaultFileName + ".pdf"
                    : inputFileName;

                try
                {
                    // The layout engine gets its own fresh paper settings for the same report
                    // type, and the selected paper size is cast to a Size for the paginator.
                    var paginator = new ReportPaginator(pages, new LayoutEngine { PaperSettings = GetPaperSettings(reportType) }, (Size)SelectedPaperSize);
                    // An existing file at the target path, for example from a second print within
                    // the same second, is removed before printing.
                    if (File.Exists(pdfFileName))
                    {
                        File.Delete(pdfFileName);
                    }

                    var stopwatch = new System.Diagnostics.Stopwatch();
                    stopwatch.Start();
                    Printer.DefaultPdfPrinter.PrintDocument(paginator.DocumentPaginator, pdfFileName, true);
                    // A print call that returns without producing the file is turned into a
                    // FileNotFoundException, so it reaches the same error dialog as other
                    // failures.
                    if (!File.Exists(pdfFileName))
                    {
                        throw new FileNotFoundException("GeneratedPDFFileNotFound", pdfFileName);
                    }

                    stopwatch.Stop();
                    // The size uses integer division, so 1535 bytes is logged as 1 KB.
                    System.Diagnostics.Trace.WriteLine($"SmileCreator: PDF creation took {stopwatch.ElapsedMilliseconds} ms. Filesize: {new FileInfo(pdfFileName).Length / 1024} KB written to: {pdfFileName}");

                    // The command captures this call's path, so the notification's explorer action
                    // opens this specific file.
                    RelayCommand command = new RelayCommand(_ => FileUtil.OpenInExplorer(pdfFileName));

                    SolverenNotificationAction explorerAction =
                        new SolverenNotificationAction(ConfigBase.Translation["SmileDesign.OpenInExplorer"], command, false);

                    List<SolverenNotificationAction> actions = new();
                    actions.Add(explorerAction);

                    SolverenNotification.Show(
                        ConfigBase.Translation["SmileDesign.FileWasSavedInProjectDirectory"] + Environment.NewLine + Environment.NewLine +
                        ConfigBase.Translation["FileName"] + ": " + pdfFileName,
                        ConfigBase.Translation["SmileDesign.PdfFileIsCreated"],
                        ConfigBase.Icon["PDFButtonWhite"],
                        true,
                        "PDFButtonWhite",
                        actions);

                    return pdfFileName;
                }
                catch (Exception exception)
                {
                    // Any exception from pagination, deletion, printing or the notification is
                    // shown with all inner exception messages and the target file name.
                    MultiMessageBoxItemData okData =
                        new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.Ok"], "",
                            ConfigBase.Icon["AcceptIcon"]);
                    MultiMessageBox.Show(ConfigBase.Translation["SmileDesign.PrintingPdfFailed"],
                        ConfigBase.Translation["SmileDesign.PrintingPdfFailed"] + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception)
                        + Environment.NewLine + ConfigBase.Translation["FileName"] + ": " + pdfFileName, null,
                        new List<MultiMessageBoxItemData> { okData });
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps the report type to the infix placed between project name and timestamp; a type not
        /// listed yields an empty string, so the timestamp follows the project name directly.
        /// </summary>
        private string GenerateFileNameText(ReportType reportType)
        {
            string reportTypeText = "";
            switch (reportType)
            {
                case ReportType.SmileCreatorReport:
                    reportTypeText = "-report-smile-creator-";
                    break;
                case ReportType.OrthoPatientReport:
                    reportTypeText = "-report-smile-creator-ART-patient-";
                    break;
                case ReportType.OrthoDoctorReport:
                    reportTypeText = "-report-smile-creator-ART-doctor-";
                    break;
            }
            return reportTypeText;
        }

        private async Task OpenPdfFileAsync()
        {
            IsPrintAndExportPopupOpen = false;

            Jaw jaw = _model?.Jaw;

            if (jaw is null)
            {
                return;
            }

            // When this check returns false the method ends without printing or opening anything.
            if (!CheckAndConfirmForUpdatedScreenshotDataAddedToReports(jaw))
            {
                return;
            }

            // Printing to the default path happens only when no PDF has been created yet;
            // otherwise the existing files are reused.
            if (!IsPdfCreated)
            {
                await PrintPdfAsync(true, "");
            }

            // A non-null setting decides on its own; only when it is null does holding the Control
            // key at this moment turn on automatic opening.
            var autoOpenFile = ApplicationSettings.SmileDesignWindowPDFAutoShowAfterExport ?? (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0;

            if (IsPdfCreated && autoOpenFile)
            {
                // Each of the three stored report paths is checked and opened separately, so
                // several viewers may start. UpdateAllPreviews sets all three to null, so a path
                // is only present if set after the last preview rebuild.
                if (DoesFileExist(this._smileDesignReportFileName))
                {
                    OpenPdfFileName(_smileDesignReportFileName);
                }

                if (DoesFileExist(_patientReportFileName))
                {
                    OpenPdfFileName(_patientReportFileName);
                }

                if (DoesFileExist(_doctorReportFileName))
                {
                    OpenPdfFileName(_doctorReportFileName);
                }
            }
        }

        /// <summary>
        /// Opens the file with the shell's associated application. Returns false for a blank name,
        /// a missing file, or a start failure; a start failure also shows an error notification.
        /// </summary>
        public static bool OpenPdfFileName(string pdfFileName)
        {
            if (string.IsNullOrWhiteSpace(pdfFileName) || !System.IO.File.Exists(pdfFileName))
            {
                return false;
            }

            var startInfo = new ProcessStartInfo(pdfFileName) { UseShellExecute = true };

            try
            {
                Process.Start(startInfo);

                return true;
            }
            catch (Exception exception)
            {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("ErrorStartingPDFViewer", [pdfFileName, exception.Message]), ConfigBase.Translation["Error"], MessageBoxImage.Error);
            }

            return false;
        }

        public override void Cleanup()
        {
            // The flag is set first so later scheduling checks in this class see the step as
            // cleaned up and do not restart the timer.
            _isCleanedUp = true;
            if (_updateDebounceTimer != null)
            {
                // Stop errors are ignored, and the handler is detached before the field is
                // cleared, so the timer no longer calls into this instance.
                try { _updateDebounceTimer.Stop(); } catch { }
                _updateDebounceTimer.Tick -= UpdateDebounceTimer_Tick;
                _updateDebounceTimer = null;
            }
            _contentGenerator?.Dispose();
            _contentGenerator = null;
            CleanupPages();
            base.Cleanup();
        }

        /// <summary>
        /// Drops all three page collections, notifies listeners of the empty Pages, then requests a
        /// full garbage collection.
        /// </summary>
        public void CleanupPages()
        {
            SmileDesignPages = null;
            PatientReportPages = null;
            DoctorReportPages = null;
            PageCollectionChanged?.Invoke(this, new EventArgs());
            RaisePropertyChanged(nameof(Pages));
            GC.Collect();
        }
        
        private async Task CheckCanBeExecutedAndUpdatePreview()
        {
            // With the ortho report included, a failed
            // CheckIfSubmitRestorativesCanBeExecuted(false) only logs a session event and no
            // preview update runs.
            if (IncludeOrthoReport && !CheckIfSubmitRestorativesCanBeExecuted(false))
            {
                ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.UpdateSelectedPreviewsAsync.ReportGenerationCannotBeExecuted");
            }
            else
            {
                await UpdateSelectedPreviewsAsync(updateVisualSetupIfSuccessful: true);
            }
        }

        public async Task UpdateSelectedPreviewOrButtonStateAsync(bool forceGenerate = false)
        {
            // && binds tighter than ||, so forceGenerate alone is enough; otherwise auto
            // generation must be on, no load running, the step active and not cleaned up.
            if (forceGenerate || SmileDesignGenerateReportAutomatically && !IsLoading && IsActive && !_isCleanedUp)
            {
                await UpdateSelectedPreviewsAsync(updateVisualSetupIfSuccessful: true);
            }
            else
            {
                // Without generation only the button state is updated, and a null selection counts
                // as selected. Example: ortho included, doctor false, patient null gives true.
                IsGenerateReportAvailable = IncludeOrthoReport ? IsOrthoDoctorReportSelected.GetValueOrDefault(true) || IsOrthoPatientReportSelected.GetValueOrDefault(true) :
                    IsSmileCreatorReportSelected.GetValueOrDefault(true);
            }
        }
        
        public void UpdateSelectedPreviewFireAndForget(bool forceGenerate = false)
        {
            // Same decision as UpdateSelectedPreviewOrButtonStateAsync, but the update is
            // scheduled instead of awaited.
            if (forceGenerate || SmileDesignGenerateReportAutomatically && !IsLoading && IsActive && !_isCleanedUp)
            {
                UpdateSelectedPreviewFireAndForget_ScheduleUpdate(forceGenerate);
                return;
            }
            IsGenerateReportAvailable = IncludeOrthoReport
                ? (IsOrthoDoctorReportSelected.GetValueOrDefault(true) || IsOrthoPatientReportSelected.GetValueOrDefault(true))
                : IsSmileCreatorReportSelected.GetValueOrDefault(true);
        }

        private void UpdateSelectedPreviewFireAndForget_ScheduleUpdate(bool forceGenerate)
        {
            // Each request bumps the dirty counter, so a running update that snapshotted an older
            // value can tell that newer input arrived.
            _reportUpdateDirtyNumber++;
            if (forceGenerate)
            {
                // A forced request cancels any pending debounce tick and posts the update to the
                // dispatcher at once.
                if (_updateDebounceTimer != null && _updateDebounceTimer.IsEnabled)
                    _updateDebounceTimer.Stop();
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () => await RunDebouncedUpdateAsync()));
                return;
            }
            // Restarting the timer resets its countdown, so a burst of requests leads to one tick
            // after the last one. While the timer is still null, these calls do nothing.
            _updateDebounceTimer?.Stop();
            _updateDebounceTimer?.Start();
        }

        /// <summary>
        /// Declared async void because it is an event handler; exceptions thrown after the await
        /// are not observed by the timer.
        /// </summary>
        private async void UpdateDebounceTimer_Tick(object sender, EventArgs e)
        {
            await DebouncedUpdateSelectedPreviews();
        }

        private async Task RunDebouncedUpdateAsync()
        {
            await UpdateSelectedPreviewsAsync(updateVisualSetupIfSuccessful: true);
        }

        public async Task UpdateSelectedPreviewsAsync(bool updateVisualSetupIfSuccessful = true)
        {
            // Each call snapshots the dirty counter, which it marks as handled, and a call that
            // goes on takes a new id. After every await, a call whose id is no longer current
            // stops, so only the newest update publishes pages.
            int reportUpdateDirtyNumber = _reportUpdateDirtyNumber;
            _reportUpdateDirtyNumberDone = reportUpdateDirtyNumber;

            // In auto mode an inactive step returns before taking an event id, so it does not
            // invalidate an update already running.
            if (SmileDesignGenerateReportAutomatically && !IsActive)
            {
                return;
            }

            // Taking a new id makes every earlier call stale at its next id check.
            int currentEventId = ++_updateEventId;

            try
            {
                IsLoading = true;
                this.MainWindow.IsWaiting = true;
            }
            catch (Exception exception)
            {
                MessageBox.Show($"Callstack Error 1:\r\n{exception}");
            }

            try
            {
                // During this delay a later call can take a newer id; this call then stops at the
                // check below without building pages.
                await Task.Delay(200);
            }
            catch (Exception exception)
            {
                MessageBox.Show($"Callstack Error 2:\r\n{exception}");
            }

            try
            {
                if (currentEventId != _updateEventId)
                    return;

                // The content generator is built on first use and reused by later updates.
                if (_contentGenerator == null)
                {
                    _contentGenerator = new ContentGenerator(_model) { EnforceScreenshotClearColorAlphaToZero = !IsPlanningIDCurrent };
                    _contentGenerator.DeepCopySmileDesign(_model);
                }

                if (updateVisualSetupIfSuccessful)
                {

                    // Screenshots are created only when the ortho content is not valid and an
                    // ortho report with a selected item is included.
                    if (IsCreateOrthoScreenshots())
                    {
                        bool success = await CreateScreenShotsForReports();

                        if (currentEventId != _updateEventId)
                            return;

                        // If a new request arrived while screenshots were created, these results
                        // are dropped without publishing, and the request is passed on to
                        // UpdateSelectedPreviewFireAndForget when auto mode is on and the step is
                        // not cleaned up.
                        if (reportUpdateDirtyNumber != _reportUpdateDirtyNumber)
                        {
                            if (SmileDesignGenerateReportAutomatically && !_isCleanedUp)
                            {
                                UpdateSelectedPreviewFireAndForget();
                            }
                            return;
                        }

                        // A failed screenshot run only clears the loading flags here; unlike
                        // UpdateSelectedPreviewAsync, no notification is shown.
                        if (!success)
                        {
                            IsLoading = false;
                            MainWindow.IsWaiting = false;
                            return;
                        }
                    }

                    await _model.SetupVisualization(true);
                }
                else
                {
                    // Without visual setup, the existing smile design tool window is only brought
                    // forward before the pages are rebuilt.
                    BringSmileDesignViewToFront();
                }

                UpdateReportPages(currentEventId);

                // UpdateReportPages already raises both notifications when the id is current;
                // these raise them once more under the same check.
                if (currentEventId == _updateEventId)
                {
                    RaisePropertyChanged(nameof(Pages));
                    PageCollectionChanged?.Invoke(this, new EventArgs());
                }

            IsLoading = false;
            this.MainWindow.IsWaiting = false;

            // After a finished run in auto mode, the 500 ms debounce timer is created on first use
            // and restarted through the UI callback; any exception from this is ignored.
            if (IsActive && SmileDesignGenerateReportAutomatically && !_isCleanedUp)
            {
                try
                {
                    ServicesChangeAdapter.TriggerUICallback(() =>
                    {
                        if (_updateDebounceTimer == null)
                        {
                            _updateDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                            _updateDebounceTimer.Tick += UpdateDebounceTimer_Tick;
                        }
                        _updateDebounceTimer.Stop();
                        _updateDebounceTimer.Start();
                    }, -1);
                }
                catch { }
            }
            }
            catch (Exception exception)
            {
                // Any exception in the main block is reported, and the loading flags are cleared
                // so the UI does not stay in its waiting state.
                ErrorReporting.AddSessionEvent($"SmileDesign.ReportPageViewModel.UpdateSelectedPreviewsAsync.Exception");
                ErrorReporting.SendErrorReportWithPopupAllwaysFireAndForget(exception);

                IsLoading = false;
                this.MainWindow.IsWaiting = false;
            }
        }

        /// <summary>
        /// Finds the open SmileDesignView tool window and reopens its content through the main
        /// window. The ReferenceEquals check skips this if _model was replaced after it was read.
        /// </summary>
        private void BringSmileDesignViewToFront()
        {
            var model = this._model;
            if (model is null)
            {
                return;
            }

            var toolWindow = (DentalToolWindow)model.MainWindow.IsToolWindowOpen(typeof(SmileDesignView), true, int.MaxValue, false);
            if (toolWindow is null)
            {
                return;
            }

            var content = (UserControl)toolWindow.Content;
            if (content is not null && ReferenceEquals(model, this._model))
            {
                model.MainWindow.OpenToolWindow(content);
            }
        }

        /// <summary>
        /// True only when the ortho content is not valid, ortho reports are included, and at least
        /// one of the doctor or patient reports has a selected item.
        /// </summary>
        private bool IsCreateOrthoScreenshots()
        {
            return !IsOrthoContentValid
                   && IncludeOrthoReport
                   && (IsAnyItemInReportSelected(IsOrthoDoctorReportSelected)
                       || IsAnyItemInReportSelected(IsOrthoPatientReportSelected)
                       );
        }

        /// <summary>
        /// Pages are built into fresh collections and assigned only if this run's id is still the
        /// newest, so an older run cannot overwrite newer pages.
        /// </summary>
        private void UpdateReportPages(int currentEventId)
        {
            if (_model?.Jaw == null)
            {
                return;
            }

            ObservableCollection<Page> updatedSmileDesignPages = new ObservableCollection<Page>();
            ObservableCollection<Page> updatedPatientReportPages = new ObservableCollection<Page>();
            ObservableCollection<Page> updatedDoctorReportPages = new ObservableCollection<Page>();

            UpdateAllPreviews(ref updatedSmileDesignPages,
                ref updatedPatientReportPages,
                ref updatedDoctorReportPages);

            if (currentEventId == _updateEventId)
            {
                this.SmileDesignPages = updatedSmileDesignPages;
                this.PatientReportPages = updatedPatientReportPages;
                this.DoctorReportPages = updatedDoctorReportPages;
                RaisePropertyChanged(nameof(Pages));
                PageCollectionChanged?.Invoke(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Unlike UpdateSelectedPreviewsAsync, this variant takes no update id, checks no dirty
        /// counter and catches no exceptions, so every call that gets this far publishes its pages.
        /// It also does not create the content generator.
        /// </summary>
        public async Task UpdateSelectedPreviewAsync(bool updateVisualSetupIfSuccessful)
        {
            if (SmileDesignGenerateReportAutomatically && !IsActive)
            {
                return;
            }

            this.MainWindow.IsWaiting = true;
            await Task.Delay(200);

            if (updateVisualSetupIfSuccessful)
            {
                if (_model.Jaw == null)
                {
                    return;
                }

                if (IsCreateOrthoScreenshots())
                {
                    bool success = await CreateScreenShotsForReports();

                    if (!success)
                    {
                        // Screenshot failure is reported to the user here before the waiting state
                        // is cleared.
                        SolverenNotification.Show(ConfigBase.Translation["SmileDesign.CreatingScreenshotsFailed"], ConfigBase.Translation["SmileDesign.CreatingScreenshotsFailed"],  ConfigBase.Icon["Warning"],reducedDuration: true);
                        IsLoading = false;
                        MainWindow.IsWaiting = false;
                        return;
                    }
                }

                await _model.SetupVisualization(true);
            }
            else
            {
                BringSmileDesignViewToFront();
            }

            ObservableCollection<Page> updatedSmileDesignPages = new ObservableCollection<Page>();
            ObservableCollection<Page> updatedPatientReportPages = new ObservableCollection<Page>();
            ObservableCollection<Page> updatedDoctorReportPages = new ObservableCollection<Page>();

            UpdateAllPreviews(ref updatedSmileDesignPages,
                ref updatedPatientReportPages,
                ref updatedDoctorReportPages);

            this.SmileDesignPages = updatedSmileDesignPages;
            this.PatientReportPages = updatedPatientReportPages;
            this.DoctorReportPages = updatedDoctorReportPages;

            PageCollectionChanged?.Invoke(this, new EventArgs());
            RaisePropertyChanged(nameof(Pages));

            MainWindow.IsWaiting = false;
        }

        /// <summary>
        /// Resets the three stored PDF paths, then builds the smile creator pages only when ortho
        /// is excluded, or the patient and doctor pages only when it is included, so the two groups
        /// never appear together.
        /// </summary>
        private void UpdateAllPreviews(ref ObservableCollection<Page> smileDesignPages, ref ObservableCollection<Page> patientReportPages,
            ref ObservableCollection<Page> doctorReportPages)
        {
            this._patientReportFileName = null;
            this._doctorReportFileName = null;
            this._smileDesignReportFileName = null;

            if (IsAnyItemInReportSelected(IsSmileCreatorReportSelected) && !IncludeOrthoReport)
            {
                UpdatePreview(ref smileDesignPages);

                // Every page gets the final count, so in a three-page report each page's view
                // model has TotalPageNumber 3.
                foreach (var page in smileDesignPages)
                {
                    var pageViewModel = page.DataContext as PageViewModel;
                    pageViewModel.TotalPageNumber = smileDesignPages.Count;
                }
            }

            if (IsAnyItemInReportSelected(IsOrthoPatientReportSelected) && IncludeOrthoReport)
            {
                UpdateOrthoPatientPreview(ref patientReportPages);

                foreach (var page in patientReportPages)
                {
                    var pageViewModel = page.DataContext as PageViewModel;
                    pageViewModel.TotalPageNumber = patientReportPages.Count;
                }
            }

            if (IsAnyItemInReportSelected(IsOrthoDoctorReportSelected) && IncludeOrthoReport)
            {
                UpdateOrthoDoctorPreview(ref doctorReportPages);

                foreach (var page in doctorReportPages)
                {
                    var pageViewModel = page.DataContext as PageViewModel;
                    pageViewModel.TotalPageNumber = doctorReportPages.Count;
                }
            }
        }

        /// <summary>
        /// Returns whether the chain mode tab was selected with its controls checkbox checked, then
        /// hides the chain controls. With no open placement control, it returns false and the out
        /// value is null.
        /// </summary>
        private bool DisableChainMode(out CorrectPlacementProcessorControlNew correctPlacementControl)
        {
            correctPlacementControl = GetCorrectPlacementProcessorControlNew();
            bool wasOpen = false;

            if (correctPlacementControl != null)
            {
                wasOpen = correctPlacementControl.tabItemChainMode.IsSelected && correctPlacementControl.checkboxShowControls.IsChecked.GetValueOrDefault();

                (correctPlacementControl.Processor as CorrectPlacementProcessorNew)?.ChainControlsMustBeShown(false);
            }

            return wasOpen;
        }

        /// <summary>
        /// Returns the placement control only if its tool window is open and hosts it inside a
        /// ControlHostDialog; otherwise null.
        /// </summary>
        private CorrectPlacementProcessorControlNew GetCorrectPlacementProcessorControlNew()
        {
            if (_model.MainWindow.IsToolWindowOpen(typeof(CorrectPlacementProcessorControlNew), true, int.MaxValue, false)
                    ?.Content is ControlHostDialog cpcDialog1)
            {
                if (cpcDialog1.Control is CorrectPlacementProcessorControlNew cpcControl)
                {
                    return cpcControl;
                }
            }
            return null;
        }
    }
}
