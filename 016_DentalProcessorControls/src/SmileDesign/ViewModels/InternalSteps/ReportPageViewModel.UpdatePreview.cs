/*
 * Turns the ticked entries of ContentListSmileCreatorReport into preview pages. Each page is a
 * Page whose DataContext is a PageViewModel from CreatePageViewModel. Flags for face scan, smile
 * photo, retracted photo and restorations are read once at the start, and each section then picks
 * a grid layout from those flags and SelectedOrientation. Most sections fill a
 * TableContentViewModel with columns, rows and cells whose images come from _contentGenerator,
 * while the design and before/after sections hand their images to dedicated content view models.
 * One counter numbers the pages in the order they are appended, and after the last section the
 * content is flagged valid and a collection is forced.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using Orientation = System.Windows.Controls.Orientation;
using System.Collections.Generic;
using DentalProcessorControls.SmileDesign.Models;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Builds one preview page per ticked section, in the fixed order of the checks below, not
        /// the order of ContentListSmileCreatorReport. Pages are only appended and the collection
        /// is never cleared or reassigned here, so any pages already in it stay in front of the new
        /// ones. A section is included when any item with its name is checked, so with duplicate
        /// names one ticked entry is enough.
        /// </summary>
        private void UpdatePreview(ref ObservableCollection<Page> pages)
        {
            // HasFaceScan() on a null model yields a null bool?, so comparing with true turns a
            // missing model into false. The two image flags below likewise read a null model as no
            // photo.
            bool includeAnatomicalTeeth = _model?.HasFaceScan() == true;
            // RetractedImage and SmileImage are only tested for null here. Their contents are
            // never read in this method, which takes every photo and view from _contentGenerator
            // or, for screenshots, from GetSmileCreatorScreenshotsForExport.
            bool includeCloseUp = _model?.RetractedImage != null;
            // Wherever one photo must be chosen over the other (the overview, and the single-photo
            // branches of the before- and after-treatment pages), includeSmile is the flag tested
            // first. The retracted variant is used only when it is false.
            bool includeSmile = _model?.SmileImage != null;
            // True when either the smile or the retracted photo exists, not only when both do.
            // Layouts keyed on it still branch on includeSmile to pick the photo set.
            bool includeClosUpAndSmile = includeSmile || includeCloseUp;
            // Incremented only inside sections that actually add a page. Page numbers therefore
            // run 1, 2, 3 … over the pages produced, with no gaps for unticked or skipped
            // sections.
            int pageNumber = 0;
            // Every page of this preview uses the same report type, for the watermark and for
            // CreatePageViewModel.
            ReportPageViewModel.ReportType reportType = ReportPageViewModel.ReportType.SmileCreatorReport;
            // Runs once, before any section check. It is therefore computed even when nothing is
            // ticked and no page is produced, and it receives the same reportType that every
            // CreatePageViewModel call below is given.
            CalculateWatermarkInfo(reportType);
            // Gates the after-treatment sections below. It also switches the overview header and
            // the design subheader to their no-restorations texts.
            bool resto_available = IsRestorativesAvailable();

            // Any() scans the whole checklist for an entry with this exact key whose IsChecked is
            // set. An empty checklist or a key with no entry simply leaves the section out, with
            // no error and no page number used. Every later section repeats this test with its own
            // key.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.Overview" && item.IsChecked))
            {
                // The overview is the only page created with header and footer hidden.
                PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: true);
                // The table is given SelectedOrientation when it is constructed. The branches
                // below read SelectedOrientation again to choose a layout, so the table's
                // orientation and the chosen grid come from the same property at the time of the
                // call.
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                // Picked once and shared by all three overview layouts. Both texts are looked up
                // by key in ConfigBase.Translation, so the wording follows the active translation
                // while the key strings stay fixed in code.
                string headerText = resto_available ? ConfigBase.Translation["SmileDesign.Report.OverviewWithImages.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.OverviewWithImages.Header"];
                // Photos take precedence over the face scan. The anatomical layout is reached only
                // when neither a smile nor a retracted photo exists. With no photos and no face
                // scan, no branch runs and the page is still added with an empty table.
                if (includeClosUpAndSmile && SelectedOrientation == Orientation.Horizontal)
                {
                    // Three equal columns hold the before image, the after image and the
                    // close-ups. Rows 0 and 1 hold the header and the captions. The six star rows
                    // share the rest of the height, so an image spanning six rows fills its column
                    // and a close-up spanning three gets half of it.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // These two AddRow calls take no size arguments, unlike the 1* rows that
                    // follow. The header row 0 and the caption row 1 therefore take no share of
                    // the star height, and only rows 2 to 7 divide it.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    // Each of the six 1* rows gets one sixth of the star height. For example, 600
                    // px of star space gives 100 px per row, so a six-row image gets 600 px and a
                    // three-row close-up 300 px.
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // Cells are placed as (column, row, content, column span, row span). Here the
                    // header spans all three columns of row 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, headerText, 3, 1) { ViewModel = typeof(H1) });
                    // Caption cells pass only column, row and text. Spans, view model type and
                    // alignment are left to the Cell constructor's defaults.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"]));
                    // The before image sits in column 0 and spans one column and six rows, from
                    // row 2 to row 7. Two resource types go to GetImageSource in one array, null
                    // fills the sixth argument where headers pass typeof(H1), and the image is
                    // centred horizontally.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([
                        ReportResourceType.SmileBeforeTreatment,
                        ReportResourceType.RetractedBeforeTreatment
                    ]), 1, 6, null, HorizontalAlignment.Center));
                    // Without restorations only the before column is filled. The after and
                    // close-up columns are still laid out but stay empty, and the header uses the
                    // no-restorations text.
                    if (resto_available)
                    {
                        // The After caption goes in column 1, row 1, beside the Before caption. It
                        // is added only inside this block, so without restorations the middle
                        // column has neither caption nor image.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.After"]));
                        // A smile photo wins over a retracted one. With both present, the after
                        // view is the smile preview and the close-ups come from the smile photo.
                        if (includeSmile)
                        {
                            // Uses the same one-column, six-row span as the before image in column
                            // 0, so the before and after images line up top to bottom.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview]), 1, 6, null, HorizontalAlignment.Center));
                            // The Close-up caption is added separately in each branch rather than
                            // once before the if. With neither photo branch taken, column 2
                            // therefore stays without a caption.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                            // The two close-ups stack in the third column, in rows 2–4 and 5–7.
                            // Each is half the height of the before and after images.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthSmileBeforeTreatmentRealistic]), 1, 3, null, HorizontalAlignment.Center));
                            // Starts at row 5, directly after the first close-up's rows 2 to 4, so
                            // the two three-row cells fill rows 2 to 7 without overlapping.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 5, _contentGenerator.GetImageSource([ReportResourceType.MouthPreview]), 1, 3, null, HorizontalAlignment.Center));
                        }
                        else if (includeCloseUp)
                        {
                            // In the retracted-only case the after image takes the same one-by-six
                            // placement as the smile preview, using the retracted after-treatment
                            // resource instead.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedAfterTreatment]), 1, 6, null, HorizontalAlignment.Center));
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                            // The close-ups use the retracted before photo and the retracted photo
                            // with the model. They take the same rows as the smile close-ups, 2–4
                            // and 5–7.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedBeforeTreatment]), 1, 3, null, HorizontalAlignment.Center));
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 5, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithModel]), 1, 3, null, HorizontalAlignment.Center));
                        }
                    }
                }
                else if (includeClosUpAndSmile && SelectedOrientation == Orientation.Vertical)
                {
                    // Six columns let the before and after images span three each, side by side,
                    // while the close-up caption spans all six. Row 2 (2*) holds the main images
                    // and row 4 (1*) the close-ups, so they split the height left after the
                    // caption rows 2:1. For example, 600 px gives 400 and 200.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Rows 0, 1 and 3 are added without a size, for the header, the before/after
                    // captions and the close-up caption. Only rows 2 and 4 take star height.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    // Row 2 at 2* and row 4 at 1* split the star height two parts to one between
                    // the main images and the close-ups.
                    tableContentViewModel.AddRow(2, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header passes the H1 view model type as the sixth constructor argument,
                    // where the horizontal layout sets ViewModel in an initializer. It spans all
                    // six columns of row 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, headerText, 6, 1, typeof(H1)));
                    // The fourth argument, 3, is the column span. The Before caption therefore
                    // covers columns 0 to 2, and the After caption placed at column 3 covers 3 to
                    // 5.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 3));
                    // One row high and three columns wide in the 2* row 2, so the before image
                    // takes the left half of the page at two thirds of the star height.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[2]
                    {
                        ReportResourceType.SmileBeforeTreatment,
                        ReportResourceType.RetractedBeforeTreatment
                    }), 3, 1, null, HorizontalAlignment.Center));
                    // As in the horizontal layout, only the before half is filled without
                    // restorations. Rows 3 and 4 then get no cells, though row 4 still claims its
                    // 1* share of the height.
                    if (resto_available)
                    {
                        // Column 3 with a span of 3 puts the After caption over the right half,
                        // matching the Before caption's span on the left.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 1, ConfigBase.Translation["SmileDesign.Report.After"], 3));
                        // Same precedence as the horizontal layout: smile first, retracted only
                        // when there is no smile photo.
                        if (includeSmile)
                        {
                            // The preview fills the right half of row 2, mirroring the before
                            // image at column 0 with the same spans.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.Preview
                            }), 3, 1, null, HorizontalAlignment.Center));
                            // The close-up caption takes row 3 across all six columns. The two
                            // close-ups in row 4 then span three columns each, half the page width
                            // apiece.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"], 6));
                            // The first close-up takes the left half of row 4, columns 0 to 2.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.MouthSmileBeforeTreatmentRealistic
                            }), 3, 1, null, HorizontalAlignment.Center));
                            // The second close-up starts at column 3, the right half of row 4,
                            // beside the first.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.MouthPreview
                            }), 3, 1, null, HorizontalAlignment.Center));
                        }
                        else if (includeCloseUp)
                        {
                            // Retracted-only case: the after image and the second close-up show
                            // the retracted photo with the model.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.RetractedAfterTreatment
                            }), 3, 1, null, HorizontalAlignment.Center));
                            // The caption and close-up positions match the smile branch exactly.
                            // Only the resources differ, so a change to one branch's grid usually
                            // has to be made in the other as well.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"], 6));
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.MouthRetractedBeforeTreatment
                            }), 3, 1, null, HorizontalAlignment.Center));
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                            {
                                ReportResourceType.MouthRetractedWithModel
                            }), 3, 1, null, HorizontalAlignment.Center));
                        }
                    }
                }
                else if (includeAnatomicalTeeth)
                {
                    // Face-scan-only overview: two columns, before and after, sharing a single
                    // star row for the images.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Two unsized rows for the header and the captions, then a single 1* row that
                    // gives all the remaining height to the before and after images.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans both columns of row 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, headerText, 2, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 1, null, HorizontalAlignment.Center));
                    // Without restorations the right column stays empty, as in the photo layouts,
                    // and the header shows the no-restorations text chosen earlier.
                    if (resto_available)
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.After"]));
                        // The after image uses the same Preview resource as the smile layouts, in
                        // one cell at column 1, row 2.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.Preview
                        }), 1, 1, null, HorizontalAlignment.Center));
                    }
                }
                // The content is attached after the branches have run, whichever matched. When
                // none matched, the page still carries a table with no columns, rows or cells.
                viewModel.Content = tableContentViewModel;
                // When ticked, the overview is always the first page this method appends, because
                // its section is checked first.
                pages.Add(new Page() { DataContext = viewModel });
            }

            // Unlike the table-based sections, this one fills a DesignViewModel and passes
            // SelectedOrientation to it, with no grid built here.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.Design" && item.IsChecked))
            {
                // ++pageNumber is a pre-increment, so the first page created gets 1. With only the
                // overview and design sections ticked they receive 1 and 2; with only the design
                // section ticked it receives 1.
                PageViewModel reportPageViewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                // Added whenever ticked. Missing restorations only swap the subheader and hide the
                // measurements table. The "as" cast yields null instead of throwing when the
                // resource is not a string[,]. The mouth preview is requested only when both
                // photos exist, and is null otherwise.
                reportPageViewModel.Content = new DesignViewModel
                {
                    HeaderText = ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.Header"],
                    OutlinedImageSubHeaderText = resto_available ? ConfigBase.Translation["SmileDesign.Report.OutlineOfAnatomicalTeeth"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.OutlineOfAnatomicalTeeth"],
                    MeasurementsTable = _contentGenerator.GetResource(ReportResourceType.MeasurementsTable) as string[,],
                    Outline = _contentGenerator.GetImageSource([ReportResourceType.Outline]),
                    OutlineWithRetracted = _contentGenerator.GetImageSource([ReportResourceType.OutlineWithRetracted]),
                    Orientation = SelectedOrientation,
                    MouthRetractedWithOutline = _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithOutline, ReportResourceType.MouthPreview]),
                    MouthPreview = includeCloseUp && includeSmile ? _contentGenerator.GetImageSource([ReportResourceType.MouthPreview]) : null,
                    ShowCloseUp = includeClosUpAndSmile,
                    ShowMeasurementsTable = resto_available,
                };
                // The initializer sets every property before the page is added.
                // MouthRetractedWithOutline passes two resource types in one array. With only a
                // smile photo, ShowCloseUp is true while MouthPreview is null, and the same holds
                // with only a retracted photo.
                pages.Add(new Page() { DataContext = reportPageViewModel });
            }

            // Added whenever ticked; no check is made here for photos, face scan or restorations.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.FacialFeatures" && item.IsChecked))
            {
                // The facial-features page has a single star column and the same grid in both
                // orientations, since SelectedOrientation is only handed to the table and never
                // branched on here.
                PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                tableContentViewModel.AddColumn(1, GridUnitType.Star);
                tableContentViewModel.AddRow();
                tableContentViewModel.AddRow();
                // Only row 2 is a star row, so the facial-features image takes all height left
                // after rows 0 and 1.
                tableContentViewModel.AddRow(1, GridUnitType.Star);
                // The header is placed in row 1 rather than row 0, so the unsized row 0 holds no
                // cell.
                tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.FacialFeatures.Header"], 0, 0, typeof(H1)));
                // The FacialFeatures resource fills the star row 2 and is centred horizontally.
                tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                {
                    ReportResourceType.FacialFeatures
                }), 0, 0, null, HorizontalAlignment.Center));
                viewModel.Content = tableContentViewModel;
                // When both sections are ticked, this page follows the design page and takes the
                // next number in sequence.
                pages.Add(new Page() { DataContext = viewModel });
            }

            // Shows the before-treatment photos or, without photos, the face-scan views. With
            // neither photos nor a face scan no branch matches, and the page is still added with
            // an empty table.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.ActualSituationImages" && item.IsChecked))
            {
                PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                // The both-photos branches must stay ahead of the either-photo branches.
                // includeClosUpAndSmile is also true when both photos exist, so moving these later
                // would make them unreachable.
                if (includeCloseUp && includeSmile && SelectedOrientation == Orientation.Horizontal)
                {
                    // Three columns: smiling, retracted, and the two close-ups stacked in the
                    // third. The smiling and retracted images span rows 2–4.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Two unsized rows for the header and captions, then three 1* rows. With 600
                    // px of star height each row gets 200 px: the main images spanning rows 2–4
                    // get 600 px, and each close-up 200 px.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all three columns of row 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 3, 1) { ViewModel = typeof(H1) });
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 3, null, HorizontalAlignment.Left));
                    // The Retracted caption and image sit in column 1, with the same rows and
                    // spans as the smiling image beside them.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedBeforeTreatment]), 1, 3, null, HorizontalAlignment.Left));
                    // The Close-up caption tops column 2, above the close-ups stacked in rows 2
                    // and 3.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    // The smile close-up takes one cell in row 2, and the retracted close-up takes
                    // row 3 below it, with spans left to the defaults. Row 4 of this column gets
                    // no cell.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthSmileBeforeTreatmentRealistic]), 1, 1));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedBeforeTreatment])));
                }
                else if (includeCloseUp && includeSmile && SelectedOrientation == Orientation.Vertical)
                {
                    // Six columns let the smiling and retracted images span three each. The
                    // close-up caption in row 3 spans all six, and the two close-ups in row 4 take
                    // three each.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Rows 0 to 3 are added without a size and only row 4 is 1*. The close-ups in
                    // row 4 take the star height, while the main images in row 2 take no star
                    // share.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all six columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 6, 1, typeof(H1)));
                    // The Smiling caption covers columns 0 to 2 and the Retracted caption covers
                    // columns 3 to 5, each with a column span of 3.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"], 3));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"], 3));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 3, 1, null, HorizontalAlignment.Left));
                    // The retracted image starts at column 3 with a column span of 3. Its row span
                    // and alignment are left to the constructor defaults.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                    {
                        ReportResourceType.RetractedBeforeTreatment
                    }), 3));
                    // The close-up caption spans all six columns of row 3, above the two
                    // close-ups.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"], 6));
                    // The two close-ups split row 4 into halves, smile on the left and retracted
                    // on the right.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                    {
                        ReportResourceType.MouthSmileBeforeTreatmentRealistic
                    }), 3));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                    {
                        ReportResourceType.MouthRetractedBeforeTreatment
                    }), 3));
                }
                else if (includeClosUpAndSmile && SelectedOrientation == Orientation.Horizontal)
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header is given a column span of 2 in this single-photo layout.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 2, 1, typeof(H1)));
                    // The close-up caption is shared by both cases. Only the main caption and the
                    // image pair depend on which photo exists.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    // Reached only when exactly one photo exists, because the both-photos cases
                    // were taken by the earlier branches. This test therefore decides which photo
                    // that is.
                    if (includeSmile)
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 1, null, HorizontalAlignment.Left));
                        // The close-up goes in column 1 of the image row, beside the main photo,
                        // under the shared close-up caption.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.MouthSmileBeforeTreatmentRealistic
                        })));
                    }
                    else
                    {
                        // Retracted-only case: the retracted before-treatment photo and its mouth
                        // close-up take the same cells the smile case uses.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.RetractedBeforeTreatment
                        }), 1, 1, null, HorizontalAlignment.Left));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.MouthRetractedBeforeTreatment
                        })));
                    }
                }
                else if (includeClosUpAndSmile && SelectedOrientation == Orientation.Vertical)
                {
                    // Single column: the main photo sits in row 2 (2*) and its close-up in row 4
                    // (1*), so the main photo gets two thirds of the star height.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Rows 0, 1 and 3 are unsized, for the header, the main-photo caption and the
                    // close-up caption.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(2, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans the single column.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 1, 1, typeof(H1)));
                    // The close-up caption in row 3 is shared by both cases. The photo-dependent
                    // caption goes in row 1, inside the if below.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    if (includeSmile)
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 1, null, HorizontalAlignment.Left));
                        // The close-up sits in row 4, the 1* row below its caption, so with 600 px
                        // of star height it gets 200 px and the main photo 400 px.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.MouthSmileBeforeTreatmentRealistic
                        })));
                    }
                    else
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.RetractedBeforeTreatment
                        }), 1, 1, null, HorizontalAlignment.Left));
                        // Same rows as the smile case, with the retracted mouth close-up in row 4.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.MouthRetractedBeforeTreatment
                        })));
                    }
                }
                else if (includeAnatomicalTeeth && SelectedOrientation == Orientation.Horizontal)
                {
                    // The third column stacks the top and bottom views, each with its own caption
                    // in rows 1 and 3. Front and lateral span rows 2–4 to match that full height.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Rows are header 0, caption 1, 1* row 2, caption 3 and 1* row 4. With 600 px
                    // of star height each 1* row gets 300 px: front and lateral span both plus row
                    // 3, while top and bottom get 300 px each.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all three columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 3, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Front"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Lateral"]));
                    // The Lateral image uses the left view before treatment and spans rows 2–4,
                    // like the front image beside it.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.LeftViewBeforeTreatment]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.Top"]));
                    // The top view takes only row 2 of column 2, leaving row 3 for the Bottom
                    // caption.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.FrontTopViewBeforeTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 3, ConfigBase.Translation["SmileDesign.Report.Bottom"]));
                    // The bottom view sits in row 4, under its caption in row 3.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontBottomViewBeforeTreatment]), 1, 1, null, HorizontalAlignment.Left));
                }
                else if (includeAnatomicalTeeth && SelectedOrientation == Orientation.Vertical)
                {
                    // Two columns: front and lateral side by side in row 2, top and bottom in row
                    // 4. Both rows are 1*, so the two pairs get equal height.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationImages.Header"], 3, 1, typeof(H1)));
                    // The Front and Lateral captions share row 1, one per column, above their
                    // images in row 2.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Front"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(new ReportResourceType[1]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Lateral"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.LeftViewBeforeTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    // The Top and Bottom captions use row 3, the unsized row between the two 1*
                    // rows, above their images in row 4.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.Top"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontTopViewBeforeTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 3, ConfigBase.Translation["SmileDesign.Report.Bottom"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontBottomViewBeforeTreatment]), 1, 1, null, HorizontalAlignment.Left));
                }

                viewModel.Content = tableContentViewModel;
                // As with the overview, the page is appended even when no branch matched and the
                // table is empty.
                pages.Add(new Page() { DataContext = viewModel });
            }

                        // Skipped entirely without restorations, so it uses no page number. It has
                        // the same branch order and grid shapes as the actual-situation page, with
                        // after-treatment resources in the matching cells.
                        if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.AfterTreatmentImages" && item.IsChecked) && resto_available)
            {
                // When restorations are missing, the block is skipped before this call and
                // pageNumber is left unchanged. For example, if pages 1–3 were added above, the
                // next page added gets 4.
                PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                // The branch order matches the actual-situation page, so the same rule applies:
                // the both-photos branches must come before the either-photo branches to stay
                // reachable.
                if (includeCloseUp && includeSmile && SelectedOrientation == Orientation.Horizontal)
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all three columns of row 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 3, 1) { ViewModel = typeof(H1) });
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                    // Preview takes the place of the before smile photo, spanning rows 2–4 in
                    // column 0.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                    // RetractedAfterTreatment fills column 1 with the same spans, so it lines up
                    // with the smile preview.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedAfterTreatment]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    // MouthPreview and MouthRetractedWithModel are the after-treatment
                    // counterparts of the two close-ups on the actual-situation page, in the same
                    // cells.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthPreview]), 1, 1));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithModel])));
                }
                else if (includeCloseUp && includeSmile && SelectedOrientation == Orientation.Vertical)
                {
                    // Unlike the other layouts, none of the five rows here gets a star share. The
                    // close-up caption spans both columns.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    // The header spans both columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 2, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                    // Row 2 holds the smile preview on the left and the retracted after image on
                    // the right, one cell each.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedAfterTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    // The close-up caption spans both columns of row 3.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"], 2));
                    // Only this close-up is centred. The one beside it in column 1 keeps the
                    // constructor defaults.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource([ReportResourceType.MouthPreview]), 1, 1, null, HorizontalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithModel])));
                }
                else if (includeClosUpAndSmile && SelectedOrientation == Orientation.Horizontal)
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header is given a column span of 2 in this single-photo layout.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 2, 1, typeof(H1)));
                    // The close-up caption in column 1, row 1 is shared by both photo cases below.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    // Same precedence as before treatment: the smile preview when a smile photo
                    // exists, otherwise the retracted photo with the model.
                    if (includeSmile)
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                        // Here the main image and the close-up use default spans and alignment,
                        // where the before-treatment page aligns its main photo left.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview])));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthPreview])));
                    }
                    else
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedAfterTreatment])));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithModel])));
                    }
                }
                else if (includeClosUpAndSmile && SelectedOrientation == Orientation.Vertical)
                {
                    // Same 2:1 split as the actual-situation single-column layout, with the
                    // after-treatment images.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(2, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans the single column.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 1, 1, typeof(H1)));
                    // The close-up caption in row 3 is shared by both cases. The main caption goes
                    // in row 1, inside the if.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.CloseUp"]));
                    if (includeSmile)
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Smiling"]));
                        // The main image sits in row 2 (2*) and the close-up in row 4 (1*). With
                        // 600 px of star height that gives 400 px and 200 px.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview])));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource([ReportResourceType.MouthPreview])));
                    }
                    else
                    {
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Retracted"]));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.RetractedAfterTreatment])));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource([ReportResourceType.MouthRetractedWithModel])));
                    }
                }
                else if (includeAnatomicalTeeth && SelectedOrientation == Orientation.Horizontal)
                {
                    // Mirrors the actual-situation face-scan layout cell for cell, with the
                    // after-treatment views swapped in.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all three columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 3, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Front"]));
                    // The Front image uses Preview, the same resource the photo layouts use as the
                    // after smile image.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Lateral"]));
                    // LeftViewAfterTreatment replaces the before-treatment left view in the same
                    // cell.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.LeftViewAfterTreatment]), 1, 3, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.Report.Top"]));
                    // The top and bottom images use default spans and alignment, one row each, in
                    // rows 2 and 4.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.FrontTopViewAfterTreatment])));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 3, ConfigBase.Translation["SmileDesign.Report.Bottom"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontBottomViewAfterTreatment])));
                }
                else if (includeAnatomicalTeeth && SelectedOrientation == Orientation.Vertical)
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentImages.Header"], 3, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Front"]));
                    // The Front image uses Preview in column 0, row 2, with the lateral after view
                    // beside it in column 1.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.Preview]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, ConfigBase.Translation["SmileDesign.Report.Lateral"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.LeftViewAfterTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.Top"]));
                    // The top and bottom after-treatment views fill row 4 under their captions in
                    // row 3.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontTopViewAfterTreatment]), 1, 1, null, HorizontalAlignment.Left));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 3, ConfigBase.Translation["SmileDesign.Report.Bottom"]));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource([ReportResourceType.FrontBottomViewAfterTreatment]), 1, 1, null, HorizontalAlignment.Left));
                }

                viewModel.Content = tableContentViewModel;
                pages.Add(new Page() { DataContext = viewModel });
            }

            // Added whenever ticked; restorations, photos and the face scan are not checked here.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.ActualSituationScan" && item.IsChecked))
            {
                // With no restorations or branch condition involved, this page takes the next
                // number whenever its checklist entry is ticked.
                PageViewModel reportPageViewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                // Any orientation other than Horizontal takes the else branch. The photo sections,
                // by contrast, test Horizontal and Vertical explicitly.
                if (SelectedOrientation == Orientation.Horizontal)
                {
                    // Three equal columns over two star rows. Left, front and right views go in
                    // row 1; front-top, front-bottom and upper jaw in row 2.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Only the header row is unsized. The two 1* rows split the rest equally, so
                    // 600 px gives 300 px per row of views.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans all three columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Header"], 3, 1, typeof(H1)));
                    // Each view is centred both horizontally and vertically within its cell.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.JawScanLeft
                        }), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    // JawScanFront sits in the middle column, between the left and right views.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource([ReportResourceType.JawScanFront]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource([  ReportResourceType.JawScanRight]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    // The second row holds front-top, front-bottom and upper jaw, left to right.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanFrontTop]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanFrontBottom]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.UpperJaw]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                }
                else
                {
                    // Two columns over three star rows, pairing front with front-bottom, left with
                    // right, and front-top with upper jaw.
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // Three 1* rows after the header, so 600 px of star height gives 200 px per
                    // pair of views.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Header"], 2, 1, typeof(H1)));
                    // Row 1 pairs the front view with the front-bottom view.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource([ReportResourceType.JawScanFront]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1,_contentGenerator.GetImageSource([ReportResourceType.JawScanFrontBottom]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    // Row 2 pairs the left and right views.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanLeft]),
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2,_contentGenerator.GetImageSource( [ReportResourceType.JawScanRight]),
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    // Row 3 pairs the front-top view with the upper jaw.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, _contentGenerator.GetImageSource([ReportResourceType.JawScanFrontTop]),
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 3, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.UpperJaw
                        }), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                }

                reportPageViewModel.Content = tableContentViewModel; 
                pages.Add(new Page() { DataContext = reportPageViewModel });
            } 

            // Both the ticked entry and restorations are required. When either is missing, no page
            // is built and no page number is used.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.AfterTreatmentScan" && item.IsChecked) && resto_available)
            {
                PageViewModel reportPageViewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                // Same grid and cell positions as the actual-situation scan page, using the
                // initial-model variants. This way the two pages compare view for view; change
                // both together.
                if (SelectedOrientation == Orientation.Horizontal)
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Header"], 3, 1, typeof(H1)));
                    // JawScanWithInitialModelLeft sits at column 0, row 1, where the
                    // actual-situation page has JawScanLeft.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.JawScanWithInitialModelLeft
                        }), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFront]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource([   ReportResourceType.JawScanWithInitialModelRight ]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFrontTop]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFrontBottom]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    // UpperJawWithInitialModel takes the cell where the actual-situation page puts
                    // UpperJaw.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource([ReportResourceType.UpperJawWithInitialModel]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                }
                else
                {
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    tableContentViewModel.AddColumn(1, GridUnitType.Star);
                    // The rows match the actual-situation vertical layout: one unsized header row
                    // and three 1* rows.
                    tableContentViewModel.AddRow();
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    tableContentViewModel.AddRow(1, GridUnitType.Star);
                    // The header spans both columns.
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Header"], 2, 1, typeof(H1)));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1,
                        _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFront]), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 1, 
                        _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFrontBottom]), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelLeft]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 2,  _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelRight]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));

                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3,_contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFrontTop]), 
                        0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                    tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(1, 3, _contentGenerator.GetImageSource(new ReportResourceType[1]
                        {
                            ReportResourceType.UpperJawWithInitialModel
                        }), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
                }

                reportPageViewModel.Content = tableContentViewModel; 
                pages.Add(new Page() { DataContext = reportPageViewModel });
            }

            // Needs restorations like the other after-treatment sections. Orientation is passed to
            // the content view model instead of building a table here.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.BeforeAndAfterWithModel" && item.IsChecked) && resto_available)
            {
                // Only the front, left and right jaw-scan views are passed, each as a plain scan
                // and as a with-initial-model scan. That makes six views, with no top, bottom or
                // upper-jaw image.
                PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                viewModel.Content = new BeforeAfterWithModelContentViewModel
                {
                    HeaderText = ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithModel.Header"],
                    After = _contentGenerator.GetImageSource([ReportResourceType.Preview]),
                    Before = _contentGenerator.GetImageSource(new ReportResourceType[1]),
                    JawScanFront = _contentGenerator.GetImageSource([ReportResourceType.JawScanFront]),
                    JawScanLeft = _contentGenerator.GetImageSource([ReportResourceType.JawScanLeft]),
                    JawScanRight = _contentGenerator.GetImageSource([ReportResourceType.JawScanRight]),
                    JawScanWithModelFront = _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelFront]),
                    JawScanWithModelLeft = _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelLeft]),
                    JawScanWithModelRight = _contentGenerator.GetImageSource([ReportResourceType.JawScanWithInitialModelRight]),
                    Orientation = SelectedOrientation,
                };
                // Appended after the scan pages when those are ticked, so it follows them in page
                // order.
                pages.Add(new Page() { DataContext = viewModel });
            }

            // This section can add any number of pages, including none, and each page it adds
            // takes a page number.
            if (ContentListSmileCreatorReport.Any(item => item.Name == "SmileCreatorReport.Screenshots" && item.IsChecked))
            {
                // Fetched once. An empty list adds no pages and uses no page numbers.
                List<ScreenshotItemInformation> screenshotInformation = GetSmileCreatorScreenshotsForExport();
                // Only Horizontal and Vertical are handled here, with no else. Any other
                // orientation value leaves this section without pages.
                if (SelectedOrientation == Orientation.Horizontal)
                {
                    // One page per screenshot: the section header, the caption in row 1 and the
                    // image in the star row 2.
                    foreach (var screenshot in screenshotInformation)
                    {
                        // Inside the loop, so every screenshot advances pageNumber. Three
                        // screenshots after four earlier pages get numbers 5, 6 and 7.
                        PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                        TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                        tableContentViewModel.AddColumn(1, GridUnitType.Star);
                        // The two unsized rows hold the section header and the caption. Only row 2
                        // is 1* and takes the image.
                        tableContentViewModel.AddRow();
                        tableContentViewModel.AddRow();
                        tableContentViewModel.AddRow(1, GridUnitType.Star);
                        // The same section header is repeated on every screenshot page.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.Screenshots.Header"], 0, 0, typeof(H1)));
                        // UserDefinedCommentForCaption is used as the caption text in row 1, with
                        // a span of one column and one row.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, screenshot.UserDefinedCommentForCaption, 1, 1));
                        // ScreenshotData is converted with ImageHelper.ConvertToWpfImage as each
                        // page is built, rather than obtained through _contentGenerator like the
                        // other images.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, DentalConfig.ImageHelper.ConvertToWpfImage(screenshot.ScreenshotData), 0, 0, null, HorizontalAlignment.Center));
                        viewModel.Content = tableContentViewModel;
                        pages.Add(new Page() { DataContext = viewModel });
                    }
                }
                else if (SelectedOrientation == Orientation.Vertical)
                {
                    // Two screenshots per page, stepping by two. Five screenshots give three
                    // pages, for indices 0–1, 2–3 and 4.
                    for (int i = 0; i < screenshotInformation.Count; i += 2)
                    {
                        // One page number per pair. Five screenshots after two earlier pages give
                        // pages 3, 4 and 5.
                        PageViewModel viewModel = CreatePageViewModel(++pageNumber, reportType, hideHeaderFooter: false);
                        TableContentViewModel tableContentViewModel = new() { Orientation = SelectedOrientation };
                        tableContentViewModel.AddColumn(1, GridUnitType.Star);
                        tableContentViewModel.AddRow();
                        tableContentViewModel.AddRow();
                        tableContentViewModel.AddRow(1, GridUnitType.Star);
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.Screenshots.Header"], 0, 0, typeof(H1)));
                        // Index i is always in range, because the loop condition checks i < Count
                        // before each pass.
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 1, screenshotInformation[i].UserDefinedCommentForCaption, 1, 1));
                        tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 2, DentalConfig.ImageHelper.ConvertToWpfImage(screenshotInformation[i].ScreenshotData), 0, 0, null, HorizontalAlignment.Center));
                        // The rows for the second screenshot are added only when it exists. On an
                        // odd count the last page has three rows, and its single image keeps the
                        // whole star height.
                        if (i + 1 < screenshotInformation.Count)
                        {
                            // Rows 3 and 4 follow the first screenshot's rows. Row 3 is unsized
                            // for the second caption and row 4 is 1*, so the two images split the
                            // star height equally.
                            tableContentViewModel.AddRow();
                            tableContentViewModel.AddRow(1, GridUnitType.Star);
                            // The second caption and image go in rows 3 and 4, placed like the
                            // first pair in rows 1 and 2.
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 3, screenshotInformation[i + 1].UserDefinedCommentForCaption, 1, 1));
                            tableContentViewModel.Cells.Add(new TableContentViewModel.Cell(0, 4, DentalConfig.ImageHelper.ConvertToWpfImage(screenshotInformation[i + 1].ScreenshotData), 0, 0, null, HorizontalAlignment.Center));
                        }

                        viewModel.Content = tableContentViewModel;
                        // Each pair's page is appended inside the loop, so pages keep the
                        // screenshot list's order.
                        pages.Add(new Page() { DataContext = viewModel });
                    }
                }
            }
            
            // Set only after every page has been built. An exception above leaves the previous
            // value in place.
            IsContentValid = true;
            // GC.Collect() forces a blocking collection of all generations on the calling thread,
            // every time the preview is rebuilt.
            GC.Collect();
        }

    }
}
