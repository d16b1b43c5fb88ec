/*
 * Builds the tick-box content lists for three report kinds (smile creator, ortho patient, ortho
 * doctor) and drives printing and PDF export of the pages already generated for them. Each list
 * entry is a PopupElement keyed by a fixed id string, with a translated label and tooltip. Which
 * entries appear depends on IsRestorativesAvailable, the part types on the jaw, and an application
 * setting for screenshots. Print sends the smile creator pages as one job and the patient plus
 * doctor pages as a second job through an XPS writer. PrintPdfAsync exports each non-empty page
 * set on the UI dispatcher and collects the resulting file names.
 */
using DentalServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using Page = DentalProcessorControls.SmileDesign.Views.Report.Page;
using DentalProcessorControls.SmileDesign.VisualSetups;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Replaces ContentListSmileCreatorReport with a new collection on every call, so IsChecked
        /// states on the earlier elements are not carried over. The order of the Add calls below is
        /// the order the entries appear in the list.
        /// </summary>
        public void CreateContentList()
        {
            // Evaluated once, so every branch below works from the same answer even if the model
            // changes while the list is being built.
            bool restorativesAvailable = IsRestorativesAvailable();

            ContentListSmileCreatorReport = new ObservableCollection<PopupElement>();

            // Both branches use the same id "SmileCreatorReport.Overview" and differ only in their
            // translation keys, so code that reads the id never needs to know which label was
            // shown.
            if (restorativesAvailable)
            {
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.Overview", ConfigBase.Translation["SmileDesign.Report.OverviewWithImages.Selection"], ConfigBase.Translation["SmileDesign.Report.OverviewWithImages.ToolTip"]));
            }
            else
            {
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.Overview", ConfigBase.Translation["SmileDesign.Report.NoRestorations.OverviewWithImages.Selection"], ConfigBase.Translation["SmileDesign.Report.NoRestorations.OverviewWithImages.ToolTip"]));
            }
            ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.Design", ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.Selection"], ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.ToolTip"]));
            ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.FacialFeatures", ConfigBase.Translation["SmileDesign.Report.FacialFeatures.Selection"], ConfigBase.Translation["SmileDesign.Report.FacialFeatures.ToolTip"]));
            ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.ActualSituationImages", ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Selection"], ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.ToolTip"]));
            // After-treatment entries only make sense when restoratives exist. With restoratives
            // the list holds eight entries, without them five; the Screenshots entry below can add
            // one to either count.
            if (restorativesAvailable)
            {
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.AfterTreatmentImages", ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.ToolTip"]));
            }
            ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.ActualSituationScan", ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Selection"], ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.ToolTip"]));
            if (restorativesAvailable)
            {
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.AfterTreatmentScan", ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.ToolTip"]));
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.BeforeAndAfterWithModel", ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithModel.Selection"], ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithModel.ToolTip"]));
            }

            // The Screenshots entry depends only on the application setting and is always appended
            // last, after all restorative-dependent entries.
            if (ApplicationSettings.SmileDesignExportScreenshotsToSmileCreatorReport)
            {
                ContentListSmileCreatorReport.Add(new PopupElement("SmileCreatorReport.Screenshots", ConfigBase.Translation["SmileDesign.Report.Screenshots.Selection"], ConfigBase.Translation["SmileDesign.Report.Screenshots.ToolTip"]));
            }
        }

        /// <summary>
        /// Fills both ortho lists in one pass from a single restoratives check. Both collections
        /// are replaced before either is filled, so earlier selections in either list are
        /// discarded.
        /// </summary>
        private void CreateContentListOrthoReport()
        {
            bool restorativesAvailable = IsRestorativesAvailable();

            ContentListOrthoPatientReport = new ObservableCollection<PopupElement>();
            ContentListOrthoDoctorReport = new ObservableCollection<PopupElement>();

            #region OrthoPatientReport

            // As in the smile creator list, the two overview ids stay the same in both branches
            // and only the translation keys change.
            if (restorativesAvailable)
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithImages", ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImages.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImages.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithImagesCloseUps", ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImagesCloseUps.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImagesCloseUps.ToolTip"]));
            }
            else
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithImages", ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImages.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImages.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithImagesCloseUps", ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImagesCloseUps.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImagesCloseUps.ToolTip"]));
            }

            ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.Design", ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.Selection"], ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.ToolTip"]));

            if (restorativesAvailable)
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.FacialFeatures", ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.ToolTip"]));
            }
            else
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.FacialFeatures", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.Selection"], ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.ToolTip"]));
            }

            // Attaches a per-entry option made from a translated label, the name of the flag
            // property, and that flag's current value, read at the moment the list is built.
            var options = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowOcclusalColorMap"], nameof(ShowOcclusalColorMapPatientReport), ShowOcclusalColorMapPatientReport) };

            ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithOcclusions", ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.ToolTip"], options));

            if (restorativesAvailable)
            {
                // The veneer map is offered only when the jaw carries a MasterVeneer or Veneer
                // part. The crown check below is independent, so a jaw with both kinds of part
                // gets both map entries.
                if (_model.Jaw.AllPartTypes.Contains(ToothPartType.MasterVeneer) || _model.Jaw.AllPartTypes.Contains(ToothPartType.Veneer))
                {
                    // The veneer and crown entries use separate flags
                    // (ShowTMLStatisticsPatientVeneers and ShowTMLStatisticsPatientCrowns), so the
                    // statistics option can be set differently for each map.
                    var options2 = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowTMLStatistics"], nameof(ShowTMLStatisticsPatientVeneers), ShowTMLStatisticsPatientVeneers) };
                    ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.ToothMassLossMapVeneers", ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForVeneerMap.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForVeneerMap.ToolTip"], options2));
                }

                if (_model.Jaw.AllPartTypes.Contains(ToothPartType.MasterCrown) || _model.Jaw.AllPartTypes.Contains(ToothPartType.Crown))
                {
                    var options2 = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowTMLStatistics"], nameof(ShowTMLStatisticsPatientCrowns), ShowTMLStatisticsPatientCrowns) };
                    ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.ToothMassLossMapCrowns", ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForCrownMap.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForCrownMap.ToolTip"], options2));
                }
            }

            // The actual-situation scan is added whether or not restoratives exist. This keeps it
            // at a fixed place after the occlusion and mass-loss entries.
            ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.ActualSituationScan", ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Selection"], ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.ToolTip"]));


            // Both branches add the same three ids in the same order. Only some selection-text
            // keys switch to their NoRestorations variants, while several tooltip keys stay
            // shared.
            if (restorativesAvailable)
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.AfterTreatmentScan", ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.AfterAlignmentTreatmentScan", ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.BeforeAndAfterWithModel", ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.Selection"], ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.ToolTip"]));
            }
            else
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.AfterTreatmentScan", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AfterTreatmentScan.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.AfterAlignmentTreatmentScan", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedRestorationsVariousViews.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.ToolTip"]));
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.BeforeAndAfterWithModel", ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.Selection"], ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.ToolTip"]));
            }


            // Uses the same screenshot setting as the smile creator list, so screenshots appear in
            // both list kinds or in neither.
            if (ApplicationSettings.SmileDesignExportScreenshotsToSmileCreatorReport)
            {
                ContentListOrthoPatientReport.Add(new PopupElement("SmileDesignOrthoReport.Screenshots", ConfigBase.Translation["SmileDesign.Report.Screenshots.Selection"], ConfigBase.Translation["SmileDesign.Report.Screenshots.ToolTip"]));
            }

            #endregion

            #region OrthoDoctorReport

            // The doctor list opens with the overview entry whatever the restorative state;
            // restorative branching starts with the facial features entry.
            ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.Overview", ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithToothBow.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithToothBow.ToolTip"]));
            ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.Design", ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.Selection"], ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.ToolTip"]));

            if (restorativesAvailable)
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.FacialFeatures", ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.ToolTip"]));
            }
            else
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.FacialFeatures", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.ToolTip"]));
            }

            ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.ActualSituationScan", ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Selection"], ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.ToolTip"]));

            if (restorativesAvailable)
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.AfterTreatmentScan", ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.ToolTip"]));
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.AfterAlignmentTreatmentScan", ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.ToolTip"]));
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.BeforeAndAfterWithModel", ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.Selection"], ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.ToolTip"]));
            }
            else
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.AfterTreatmentScan", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AfterTreatmentScan.Selection"], ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.ToolTip"]));
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.AfterAlignmentTreatmentScan", ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedRestorationsVariousViews.Selection"], ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.ToolTip"]));
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.BeforeAndAfterWithModel", ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.Selection"], ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.ToolTip"]));
            }


            // The ortho-only comparison needs an Alignment part on the jaw. The
            // ortho-plus-restoration comparison needs both an Alignment part and restoratives.
            if (_model.Jaw.AllPartTypes.Contains(ToothPartType.Alignment))
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.OrthoOnlyTreatment", ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoTreatment.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoTreatment.ToolTip"]));

                if (restorativesAvailable)
                {
                    ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.OrthoRestoTreatment", ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoRestoTreatment.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoRestoTreatment.ToolTip"]));
                }
            }

            // Uses the doctor-specific flag, so the occlusal colour map option in the doctor
            // report is independent of the one in the patient report.
            var options3 = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowOcclusalColorMap"], nameof(ShowOcclusalColorMapDoctorReport), ShowOcclusalColorMapDoctorReport) };

            ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.OverviewWithOcclusions", ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.ToolTip"], options3));

            if (restorativesAvailable)
            {
                // Same veneer and crown checks as the patient list, but with different ids and
                // with the doctor-side TML statistics flags.
                if (_model.Jaw.AllPartTypes.Contains(ToothPartType.MasterVeneer) || _model.Jaw.AllPartTypes.Contains(ToothPartType.Veneer))
                {
                    var options4 = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowTMLStatistics"], nameof(ShowTMLStatisticsDoctorVeneers), ShowTMLStatisticsDoctorVeneers) };
                    ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.VirtuallyPreparedVeneers", ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForVeneer.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForVeneer.ToolTip"], options4));
                }

                if (_model.Jaw.AllPartTypes.Contains(ToothPartType.MasterCrown) || _model.Jaw.AllPartTypes.Contains(ToothPartType.Crown))
                {
                    var options4 = new List<Option> { new(ConfigBase.Translation["SmileDesign.Report.ShowTMLStatistics"], nameof(ShowTMLStatisticsDoctorCrowns), ShowTMLStatisticsDoctorCrowns) };
                    ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.VirtuallyPreparedCrowns", ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForCrown.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForCrown.ToolTip"], options4));
                }

                // The single-tooth inspector entry is added whenever restoratives exist, even when
                // neither the veneer nor the crown entry above was added.
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.SingleToothPages", ConfigBase.Translation["SmileDesign.OrthoReport.ToothMassLossInspector.Selection"], ConfigBase.Translation["SmileDesign.OrthoReport.ToothMassLossInspector.ToolTip"]));
            }

            if (ApplicationSettings.SmileDesignExportScreenshotsToSmileCreatorReport)
            {
                ContentListOrthoDoctorReport.Add(new PopupElement("SmileDesignOrthoReport.Screenshots", ConfigBase.Translation["SmileDesign.Report.Screenshots.Selection"], ConfigBase.Translation["SmileDesign.Report.Screenshots.ToolTip"]));
            }

            #endregion
        }

        /// <summary>
        /// Sets IsChecked on every element of the list that matches reportType. Any other value
        /// leaves all lists unchanged. The matching list must already have been built by one of the
        /// methods above, because foreach over a null collection throws.
        /// </summary>
        public void ContentListItemsAllIsCheckedChanged(ReportType reportType, bool isChecked)
        {
            switch (reportType)
            {
                case ReportType.SmileCreatorReport:
                    {
                        foreach (var popupElement in ContentListSmileCreatorReport)
                        {
                            popupElement.IsChecked = isChecked;
                        }
                        break;
                    }
                case ReportType.OrthoPatientReport:
                    {
                        foreach (var popupElement in ContentListOrthoPatientReport)
                        {
                            popupElement.IsChecked = isChecked;
                        }
                        break;
                    }
                case ReportType.OrthoDoctorReport:
                    {
                        foreach (var popupElement in ContentListOrthoDoctorReport)
                        {
                            popupElement.IsChecked = isChecked;
                        }
                        break;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Margin and size always come from the user's selection. Orientation comes from the
        /// selection only for the smile creator report; both ortho report types are forced to
        /// Horizontal. For example, with SelectedOrientation Vertical, the OrthoDoctorReport still
        /// gets Horizontal.
        /// </summary>
        public PaperSettings GetPaperSettings(ReportType reportType)
        {
            var orientation = SelectedOrientation;

            if (reportType == ReportType.OrthoPatientReport || reportType == ReportType.OrthoDoctorReport)
            {
                orientation = Orientation.Horizontal;
            }

            // A new PaperSettings object is returned on each call, so callers can keep or change
            // it without affecting later calls.
            var paperSettings = new PaperSettings
            {
                Margin = SelectedPaperMargin,
                Size = SelectedPaperSize,
                Orientation = orientation
            };

            return paperSettings;
        }

        /// <summary>
        /// Leaves the step only when IsAllowedToGoBackOrNext permits it. Before that, it starts PDF
        /// creation once if no PDF exists yet and the command can run, so the PDF step is triggered
        /// before base.Confirm moves the wizard on.
        /// </summary>
        public override void Confirm()
        {
            if (IsAllowedToGoBackOrNext())
            {
                if (!IsPdfCreated && MakePdfCommand.CanExecute(null))
                {
                    MakePdfCommand.Execute(null);
                }

                base.Confirm();
            }
        }

        /// <summary>
        /// Uses the same guard as Confirm but creates no PDF.
        /// </summary>
        public override void Cancel()
        {
            if (IsAllowedToGoBackOrNext())
            {
                base.Cancel();
            }
        }

        /// <summary>
        /// This method does not check bounds; any limits on PageNumber must come from its setter or
        /// from the callers.
        /// </summary>
        public void PreviousPage()
        {
            PageNumber--;
        }

        /// <summary>
        /// Like PreviousPage, this changes PageNumber by exactly one and leaves range handling to
        /// the property.
        /// </summary>
        public void NextPage()
        {
            PageNumber++;
        }

        /// <summary>
        /// Stops before any printing if the user does not confirm the screenshot check. Otherwise
        /// it can start up to two print jobs, and each one opens its own printer dialog in
        /// PrintPages.
        /// </summary>
        public void Print()
        {
            if (!CheckAndConfirmForUpdatedScreenshotDataAddedToReports(_model.Jaw))
            {
                return;
            }

            // The waiting text is cleared and the busy flag raised for the whole print. The
            // finally block restores both even if printing throws.
            WaitingDescriptionText = "";
            IsLoading = true;

            try
            {
                // SmileDesignPages is checked with null propagation. PatientReportPages and
                // DoctorReportPages are enumerated directly below, so they must not be null here.
                if (SmileDesignPages?.Any() == true)
                {
                    PrintPages(SmileDesignPages, GetPaperSettings(ReportType.SmileCreatorReport));
                }

                // Patient and doctor pages are merged into one collection, patient pages first, so
                // they print as a single job in that order.
                var combinedPages = new ObservableCollection<Page>();
                // The OrthoPatientReport settings also serve the doctor pages. This works because
                // GetPaperSettings returns the same forced horizontal layout for both ortho report
                // types.
                var paperSettingsPatientReports = GetPaperSettings(ReportType.OrthoPatientReport);

                foreach (var page in PatientReportPages)
                {
                    combinedPages.Add(page);
                }

                foreach (var page in DoctorReportPages)
                {
                    combinedPages.Add(page);
                }

                // combinedPages is never null at this point; the Any() check is what skips the
                // second job when both ortho page sets are empty.
                if (combinedPages != null && combinedPages.Any())
                {
                    PrintPages(combinedPages, paperSettingsPatientReports);
                }
            }
            finally
            {
                IsLoading = false;
                WaitingDescriptionText = ConfigBase.Translation["SmileDesign.PleaseWait.Description"];
            }
        }

        /// <summary>
        /// Paginates the pages with a LayoutEngine built from paperSettings, then asks the user for
        /// a printer. A null or empty printer name, such as from a cancelled dialog, ends the
        /// method without printing anything.
        /// </summary>
        private void PrintPages(ObservableCollection<Page> pages, PaperSettings paperSettings)
        {
            if (paperSettings == null)
            {
                return;
            }

            var layoutEngine = new LayoutEngine { PaperSettings = paperSettings };
            var paginator1 = new ReportPaginator(pages, layoutEngine);

            var printerName = SmileDesignUtils.GetPrinterNameWithDialog(_model.MainWindow);

            if (string.IsNullOrEmpty(printerName))
            {
                return;
            }

            // The queue's default print ticket is used unchanged, so paperSettings shapes the page
            // layout only through the LayoutEngine and is not copied into the ticket.
            var server = new LocalPrintServer();
            var queue = server.GetPrintQueue(printerName);
            var ticket = queue.DefaultPrintTicket;

            var writer = PrintQueue.CreateXpsDocumentWriter(queue);

            // XpsDocumentWriter.Write is the synchronous overload, so this call returns only after
            // the document has been handed to the queue. Print's busy flag stays up until then.
            writer.Write(paginator1.DocumentPaginator, ticket);
        }

        /// <summary>
        /// Clears the generated pages first. Then, if a model exists, it switches the scene to the
        /// "Report" visual setup before updating the visibilities of teeth meant for restorations.
        /// Finally it re-enables report generation and closes the print/export popup.
        /// </summary>
        public void CleanupPagesAndResetReportGeneration()
        {
            CleanupPages();

            if (_model != null)
            {
                VisualSetupManager.Instance.ChangeSetup("Report");
                SmileDesignUtils.UpdateVisibilitiesForTeethIntendedForRestorations(_model.Jaw,
                        false, true, false);
            }

            IsGenerateReportAvailable = true;
            IsPrintAndExportPopupOpen = false;
        }

        /// <summary>
        /// Returns the paths of the PDFs written, in the order smile creator, patient, doctor. The
        /// list is empty when there is no jaw, when the screenshot confirmation is declined, or
        /// when Pages exists but is empty. inputFileName is passed unchanged to every export.
        /// </summary>
        public async Task<List<string>> PrintPdfAsync(bool checkScreenshots = true, string inputFileName = "")
        {
            List<string> fileNames = new List<string>();

            // Null propagation means a missing model is handled the same way as a missing jaw.
            var jaw = _model?.Jaw;

            if (jaw == null)
            {
                return fileNames;
            }

            // Passing checkScreenshots as false skips the confirmation prompt entirely and goes
            // straight to exporting.
            if (checkScreenshots && !CheckAndConfirmForUpdatedScreenshotDataAddedToReports(jaw))
            {
                return fileNames;
            }

            // The warning appears only when Pages is non-null and empty. A null Pages falls
            // through, and the three per-report checks below then decide what is exported.
            if (Pages != null && !Pages.Any())
            {
                DentalGUIHelper.SolverenNotification.Show(
                    "SmileDesign.NoPagesToPrint.Hint",
                    "SmileDesign.NoPagesToPrint",
                    ConfigBase.Icon["Error.SolverenNotification"],
                    isCloseButtonVisible: true);

                return fileNames;
            }

            if (SmileDesignPages?.Any() == true)
            {
                // The field is assigned even when the export returns null, so a failed export
                // replaces any earlier file name with null. Only non-null names go into the
                // returned list.
                _smileDesignReportFileName = await PrintPdfPagesAsync(SmileDesignPages, inputFileName, ReportType.SmileCreatorReport);

                if (_smileDesignReportFileName != null)
                {
                    fileNames.Add(_smileDesignReportFileName);
                }
            }

            // Each report kind is exported in its own awaited call, so the exports run one after
            // another and never overlap.
            if (PatientReportPages?.Any() == true)
            {
                _patientReportFileName = await PrintPdfPagesAsync(PatientReportPages, inputFileName, ReportType.OrthoPatientReport);

                if (_patientReportFileName != null)
                {
                    fileNames.Add(_patientReportFileName);
                }
            }

            if (DoctorReportPages?.Any() == true)
            {
                _doctorReportFileName = await PrintPdfPagesAsync(DoctorReportPages, inputFileName, ReportType.OrthoDoctorReport);

                if (_doctorReportFileName != null)
                {
                    fileNames.Add(_doctorReportFileName);
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Runs the synchronous PrintPdfPages through Application.Current.Dispatcher and awaits its
        /// result. Page objects are WPF views, and WPF objects may only be used on the thread that
        /// owns them. If this is called from the UI thread, InvokeAsync queues the work instead of
        /// running it inline.
        /// </summary>
        async Task<string> PrintPdfPagesAsync(ObservableCollection<Page> pages, string inputFileName, ReportType reportType)
        {
            return await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return PrintPdfPages(pages, inputFileName, reportType);
            });
        }

    }
}
