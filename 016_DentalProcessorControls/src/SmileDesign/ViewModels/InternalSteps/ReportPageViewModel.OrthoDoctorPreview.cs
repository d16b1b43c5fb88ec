/*
 * Builds the page list for the ortho doctor report preview. UpdateOrthoDoctorPreview goes through
 * a fixed sequence of sections. For each section whose entry in ContentListOrthoDoctorReport is
 * checked, it creates a numbered page view model, fills its Content and appends a Page wrapping it
 * to the caller's collection. Most sections lay out translated headers and captions plus images
 * fetched from _contentGenerator by ReportResourceType in a column and row grid. A
 * restorativesAvailable flag, computed once up front, switches header texts and drops the
 * restoration-only sections, and one running counter numbers pages in the order they are added.
 */
using DentalConfig;
using DentalData;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Only adds to pages: entries already in the collection stay in front and the new pages
        /// follow them, and the ref parameter is never reassigned. The order of sections in the
        /// output is fixed by the order of the if blocks below, not by the order of the items in
        /// ContentListOrthoDoctorReport. Each section is independent, so skipping one changes only
        /// the page numbers of the ones after it.
        /// </summary>
        public void UpdateOrthoDoctorPreview(ref ObservableCollection<Views.Report.Page> pages)
        {
            // Running page number shared by every section. Each created page takes ++number, so
            // the first page added gets 1 and the numbers stay without gaps whatever sections are
            // unchecked. Example: with Overview and Design unchecked, the facial features page
            // becomes page 1 and the actual situation scan page becomes page 2.
            int number = 0;      
            bool hasRetractedPic = _model?.RetractedImage != null ? true : false;  
            bool hasSmilePic = _model?.SmileImage != null ? true : false;

            // The same report type is passed to the watermark calculation and to every
            // CreatePageViewModel and GetDesignPageViewModel call below.
            var reportType = ReportType.OrthoDoctorReport;
            // Runs once per rebuild, before any page view model in this method is created.
            CalculateWatermarkInfo(reportType);

            // Evaluated once and reused by every section. When false, headers and captions switch
            // to their NoRestorations or ortho-only keys. The OrthoRestoTreatment,
            // VirtuallyPreparedVeneers, VirtuallyPreparedCrowns and SingleToothPages sections are
            // then skipped even if they are checked.
            var restorativesAvailable = IsRestorativesAvailable();

            // Every section repeats this test: a page is built only if some item with exactly this
            // name has IsChecked equal to true. Any stops at the first match, so duplicate names
            // still give a single page. A name missing from the list simply omits the section and
            // consumes no page number.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.Overview" && item.IsChecked == true))
            {
                // Only this overview page passes the third argument true; every other section uses
                // the two-argument form.
                var overview = CreatePageViewModel(++number, reportType, true);

                // Content is assigned before the table is filled; the cells added below go into
                // the same table object that the page already references.
                var ovTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                overview.Content = ovTable;

                // Light selects LightTheme with LightLogoPath; every other Theme value falls
                // through to DarkTheme with DarkLogoPath.
                var reportTheme = SelectedTheme == Theme.Light
                        ? ReportTheme.LightTheme(LightLogoPath)
                        : ReportTheme.DarkTheme(DarkLogoPath);

                // The Rx form screenshot is rendered with the theme chosen above; _model?.Jaw
                // passes null when _model itself is null.
                var rxform = ContentGenerator.CreateRxFormScreenshot(_model?.Jaw, reportTheme);

                // One column and four rows: row 0 holds the header, rows 1 and 3 are fixed
                // 16-pixel gaps, and row 2 is the star row that takes the remaining height for the
                // Rx form.
                ovTable.AddColumn(1);
                ovTable.AddRow();
                ovTable.AddRow(16, GridUnitType.Pixel);
                ovTable.AddRow(1, GridUnitType.Star);
                ovTable.AddRow(16, GridUnitType.Pixel);

                //Ortho treatment with aligned toothbow
                ovTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithToothBow.Header"], 1, 1, null) { ViewModel = typeof(H1) });

                // Column 0, row 2, so the Rx form sits between the two 16-pixel spacers.
                // Throughout this method the Cell arguments are column, row, column span and row
                // span, as the layouts show. For example, a header passes 4 for its span where the
                // table has four columns.
                ovTable.Cells.Add(new TableContentViewModel.Cell(0, 2, rxform, 1, 1));
                // Cells.Last() is the cell just added, so only the Rx form is centred, not the
                // header.
                ovTable.Cells.Last().HorizontalAlignment = HorizontalAlignment.Center;
                pages.Add(new Views.Report.Page { DataContext = overview });
            }

            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.Design" && item.IsChecked == true))
            {
                // Number is passed by ref, so the design page builder takes its own number from
                // the counter. The later sections continue from whatever value it leaves.
                var design = GetDesignPageViewModel(ref number, reportType);
                pages.Add(new Views.Report.Page { DataContext = design });
            }

            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.AlignedFacialFeatures" && item.IsChecked == true))
            {
                //Facial Features
                var ffeatures = CreatePageViewModel(++number, reportType);
                // Two equal columns for a side-by-side comparison. Row 0 holds the header spanning
                // both columns, row 1 holds the two captions, and row 2, the AddRow(1) row, holds
                // the initial and aligned facial feature images.
                var ffTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                ffTable.AddColumn(1);
                ffTable.AddColumn(1);

                ffTable.AddRow();
                ffTable.AddRow();
                ffTable.AddRow(1);

                // The header key depends on restorativesAvailable. The two captions below switch
                // the same way, between the InitialPlan and AlignmentPlan pair and the
                // initial-only and ortho-only pair.
                ffTable.Cells.Add(new TableContentViewModel.Cell(0, 0, restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.Header"], 2, 1, typeof(H1)));

                ffTable.Cells.Add(new TableContentViewModel.Cell(0, 1, restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.InitialPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"], 1, 1));
                ffTable.Cells.Add(new TableContentViewModel.Cell(1, 1, restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.AlignmentPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.OrthoOnly.View"], 1, 1));

                // The initial image goes in the left column and the aligned image in the right,
                // each centred under its own caption.
                ffTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesInitial), 1, 1, null, alignment: HorizontalAlignment.Center));
                ffTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesAligned), 1, 1, null, alignment: HorizontalAlignment.Center));

                ffeatures.Content = ffTable;
                pages.Add(new Views.Report.Page { DataContext = ffeatures });
            }
            // This is the first of three scan pages that share one grid, so the same camera angle
            // sits in the same cell on each of them.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.ActualSituationScan" && item.IsChecked == true))
            {
                //Scan Images
                var scanimages = CreatePageViewModel(++number, reportType);
                // Three columns by two image rows. Row 1 shows the left, front and right scans;
                // row 2 shows front top, front bottom and upper jaw. The header spans all three
                // columns in row 0.
                var scanTable = new TableContentViewModel { Orientation = Orientation.Vertical };

                scanTable.AddColumn(1);
                scanTable.AddColumn(1);
                scanTable.AddColumn(1);

                scanTable.AddRow();
                scanTable.AddRow(1);
                scanTable.AddRow(1);

                scanTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Header"], 3, 1, typeof(H1)));

                // Both horizontal and vertical alignment are Center, so each scan is centred in
                // its cell in both directions.
                scanTable.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanLeft), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTable.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanFront), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTable.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanRight), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontTop), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontBottom), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJaw), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanimages.Content = scanTable;
                pages.Add(new Views.Report.Page { DataContext = scanimages });
            }

            // Same grid as the actual situation page, filled with the resources that show the
            // initial model distinguished on the jaw. Only the header text depends on
            // restorativesAvailable; the six images are the same either way.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.AfterTreatmentScan" && item.IsChecked == true))
            {
                //Scan Images view initial model all distinguished with initial model
                var scanimagesIM = CreatePageViewModel(++number, reportType);
                var scanTableIM = new TableContentViewModel { Orientation = Orientation.Vertical };

                scanTableIM.AddColumn(1);
                scanTableIM.AddColumn(1);
                scanTableIM.AddColumn(1);

                scanTableIM.AddRow();
                scanTableIM.AddRow(1);
                scanTableIM.AddRow(1);

                // Header spans all three columns; restorativesAvailable chooses between the normal
                // and NoRestorations keys.
                scanTableIM.Cells.Add(new TableContentViewModel.Cell(0, 0, restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AfterTreatmentScan.Header"], 3, 1, typeof(H1)));

                scanTableIM.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelAllDistinguishedLeft), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableIM.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelAllDistinguishedFront), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableIM.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelAllDistinguishedRight), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));


                scanTableIM.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelAllDistinguishedFrontTop), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableIM.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelAllDistinguishedFrontBottom), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableIM.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithInitialModelAllDistinguished), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanimagesIM.Content = scanTableIM;
                pages.Add(new Views.Report.Page { DataContext = scanimagesIM });
            }

            // Third variant of the scan grid, using the aligned-model resources in the same
            // positions as the two scan pages above.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.AfterAlignmentTreatmentScan" && item.IsChecked == true))
            {
                //Scan Images
                var scanimagesAM = CreatePageViewModel(++number, reportType);
                var scanTableAM = new TableContentViewModel { Orientation = Orientation.Vertical };
                scanTableAM.AddColumn(1);
                scanTableAM.AddColumn(1);
                scanTableAM.AddColumn(1);

                scanTableAM.AddRow();
                scanTableAM.AddRow(1);
                scanTableAM.AddRow(1);

                // Header key follows restorativesAvailable, like the other scan page headers.
                scanTableAM.Cells.Add(new TableContentViewModel.Cell(0, 0, restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedRestorationsVariousViews.Header"], 3, 1, typeof(H1)));

                scanTableAM.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedLeft), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableAM.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedFront), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                scanTableAM.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedRight), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanTableAM.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedFrontTop), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanTableAM.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedFrontBottom), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanTableAM.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithAlignedModelAllDistinguished), 0, 0, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                scanimagesAM.Content = scanTableAM;
                pages.Add(new Views.Report.Page { DataContext = scanimagesAM });
            }

            //BeforeandAfter
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.BeforeAndAfterWithModel" && item.IsChecked == true))
            {
                // Content here is a BeforeAfterWithModelContentViewModel rather than a table, so
                // no columns, rows or cells for this page are placed in this method.
                var befAfPage = CreatePageViewModel(++number, reportType);
                // Before is the Screenshot resource and After the Preview resource. The plain jaw
                // scans and the aligned-model scans supply the same three angles (front, left,
                // right) so they can be compared pairwise.
                var befAf = new BeforeAfterWithModelContentViewModel
                {
                    HeaderText = restorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.Header"],
                    After = _contentGenerator.GetImageSource(ReportResourceType.Preview),
                    Before = _contentGenerator.GetImageSource(ReportResourceType.Screenshot),
                    JawScanFront = _contentGenerator.GetImageSource(ReportResourceType.JawScanFront),
                    JawScanLeft = _contentGenerator.GetImageSource(ReportResourceType.JawScanLeft),
                    JawScanRight = _contentGenerator.GetImageSource(ReportResourceType.JawScanRight),
                    JawScanWithModelFront = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedFront),
                    JawScanWithModelLeft = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedLeft),
                    JawScanWithModelRight = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelAllDistinguishedRight),
                    Orientation = Orientation.Vertical
                };

                befAfPage.Content = befAf;
                pages.Add(new Views.Report.Page { DataContext = befAfPage });
            }

            
            // Not gated by restorativesAvailable, unlike the ortho and restoration page that
            // follows, so the ortho-only overview is produced whether or not restorations exist.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.OrthoOnlyTreatment" && item.IsChecked == true))
            {
                //Overview Ortho Only Treatment
                var overviewOrthoOnly = CreatePageViewModel(++number, reportType);
                // Four columns and five rows. Row 0 is the header, row 1 the caption for the
                // initial state, row 2 its four images, row 3 the caption for the ortho result and
                // row 4 its four images. The AddRow(1) rows are the two image rows.
                var ooTable = new TableContentViewModel { Orientation = Orientation.Vertical };

                ooTable.AddColumn(1);
                ooTable.AddColumn(1);
                ooTable.AddColumn(1);
                ooTable.AddColumn(1);

                ooTable.AddRow();
                ooTable.AddRow();
                ooTable.AddRow(1);
                ooTable.AddRow();
                ooTable.AddRow(1);

                // Header and both captions span all four columns, while each image takes one
                // column. The images appear in this order: overall view, upper jaw occlusal, lower
                // jaw occlusal, close up.
                ooTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoTreatment.Header"], 4, 1, null) { ViewModel = typeof(H1) });

                ooTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"], 4, 1));

                //row 2 Initial situation (pre-treatment plan)
                ooTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoInitialSituation), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoInitialSituationUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoInitialSituationLowerJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoInitialSituationCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                //row 3 Ortho Treatment
                ooTable.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.OrthoReport.OrthoOnly.View"], 4, 1));

                //row 4 Ortho Treatment
                ooTable.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoAfterTreatment), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoAfterTreatmentUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoAfterTreatmentLowerJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                ooTable.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoAfterTreatmentCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                overviewOrthoOnly.Content = ooTable;
                pages.Add(new Views.Report.Page { DataContext = overviewOrthoOnly });


            }
            // Needs both a checked item and restorativesAvailable. If either is missing, the page
            // is skipped without consuming a page number.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.OrthoRestoTreatment" && item.IsChecked == true) && restorativesAvailable)
            {
                //Overview Ortho Resto Treatment
                var overviewOrthoResto = CreatePageViewModel(++number, reportType);
                // Same five-row, four-column grid as the ortho-only page. Restoration-only images
                // go in row 2 and combined ortho and restoration images in row 4, so the two pages
                // line up view for view.
                var orTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                orTable.AddColumn(1);
                orTable.AddColumn(1);
                orTable.AddColumn(1);
                orTable.AddColumn(1);

                orTable.AddRow();
                orTable.AddRow();
                orTable.AddRow(1);
                orTable.AddRow();
                orTable.AddRow(1);


                orTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.InitialAndOrthoRestoTreatment.Header"], 4, 1, null) { ViewModel = typeof(H1) });

                // Captions reuse the InitialPlan and AlignmentPlan keys from the facial features
                // page.
                orTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.InitialPlan"], 4, 1));

                //row 2 Initial situation (pre-treatment plan)
                orTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoOnlyRestorative), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoOnlyRestorativeUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoOnlyRestorativeLowerJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(ReportResourceType.OrthoOnlyRestorativeCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                //row 3 Ortho Ortho & resto
                orTable.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.AlignmentPlan"], 4, 1));

                //row 4 Ortho treatment
                orTable.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoBothOrthoResto), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoBothOrthoRestoUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoBothOrthoRestoLowerJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                orTable.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(ReportResourceType.OrthoBothOrthoRestoCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                overviewOrthoResto.Content = orTable;
                pages.Add(new Views.Report.Page { DataContext = overviewOrthoResto });
            }

            // Occlusion overview: top and bottom occlusion images for each treatment state,
            // optionally with heat map images and a distance statistics row.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.OverviewWithOcclusions" && item.IsChecked == true))
            {
                //Overview Occlusions
                var overviewOcclusions = CreatePageViewModel(++number, reportType);
                var ocTable = new TableContentViewModel { Orientation = Orientation.Vertical };

                // Six columns so that the page can be split either into three groups two columns
                // wide or into two groups three columns wide, depending on restorativesAvailable
                // below.
                ocTable.AddColumn(1);
                ocTable.AddColumn(1);
                ocTable.AddColumn(1);
                ocTable.AddColumn(1);
                ocTable.AddColumn(1);
                ocTable.AddColumn(1);

                // Rows: 0 header, 1 captions, 2 top occlusion images, 4 bottom occlusion images.
                // Row 3 receives no cell in either branch below.
                ocTable.AddRow();
                ocTable.AddRow();
                ocTable.AddRow(1.0);
                ocTable.AddRow();
                ocTable.AddRow(1.0);
                // Row 5 exists only when the colour map is on. It receives the distance statistics
                // control further down, which is added under the same flag.
                if (ShowOcclusalColorMapDoctorReport)
                {
                    ocTable.AddRow();
                }

                // Header spans all six columns in row 0.
                ocTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.Header"], 6, 1, typeof(H1)));

                // With restoratives there are three groups two columns wide, starting at columns
                // 0, 2 and 4: initial, restoration only, and ortho plus restoration. Without
                // restoratives there are two groups three columns wide at columns 0 and 3, and the
                // restoration-only group is dropped. Either way the groups cover all six columns.
                if (restorativesAvailable)
                {
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 2, 1));
                    // Each image takes its WithHeatMap resource when
                    // ShowOcclusalColorMapDoctorReport is set, and the plain resource otherwise.
                    // Top images go in row 2 and bottom images in row 4, under the caption in row
                    // 1.
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopInitial), 2, 1, null, alignment: HorizontalAlignment.Center));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomInitial), 2, 1, null, alignment: HorizontalAlignment.Center));

                    // Middle group, columns 2 and 3, only present when restoratives are available.
                    ocTable.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.RestoOnlyTreatment"], 2, 1));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(2, 2, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopRestorationsOnly), 2, 1, null, alignment: HorizontalAlignment.Center));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(2, 4, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomRestorationsOnly), 2, 1, null, alignment: HorizontalAlignment.Center));

                    // Right group, columns 4 and 5.
                    ocTable.Cells.Add(new TableContentViewModel.Cell(4, 1, ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"], 2, 1));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(4, 2, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopOrthoResto), 2, 1, null, alignment: HorizontalAlignment.Center));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(4, 4, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomOrthoResto), 2, 1, null, alignment: HorizontalAlignment.Center));
                }
                else
                {
                    // Same initial images as the restorative branch, but each cell spans three
                    // columns.
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 3, 1));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopInitial), 3, 1, null, alignment: HorizontalAlignment.Center));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomInitial), 3, 1, null, alignment: HorizontalAlignment.Center));

                    // The caption key differs from the restorative branch, but the images in this
                    // group are still the OrthoResto resources.
                    ocTable.Cells.Add(new TableContentViewModel.Cell(3, 1, ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"], 3, 1));

                    ocTable.Cells.Add(new TableContentViewModel.Cell(3, 2, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedTopOrthoResto), 3, 1, null, alignment: HorizontalAlignment.Center));
                    ocTable.Cells.Add(new TableContentViewModel.Cell(3, 4, ShowOcclusalColorMapDoctorReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsAllDistinguishedBottomOrthoResto), 3, 1, null, alignment: HorizontalAlignment.Center));
                }

                // Checked again here so that a control is placed only when row 5 was added above.
                if (ShowOcclusalColorMapDoctorReport)
                {
                    // The control is built in FractionToAntagonistAreaStatistics mode. It is
                    // placed in row 5, spanning all six columns and centred below both occlusion
                    // rows.
                    var control = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.FractionToAntagonistAreaStatistics);
                    ocTable.Cells.Add(new TableContentViewModel.Cell(0, 5, control, 6, 1, alignment: HorizontalAlignment.Center));
                }

                overviewOcclusions.Content = ocTable;
                pages.Add(new Views.Report.Page { DataContext = overviewOcclusions });
            }

            // Gated by restorativesAvailable as well as by its checked item.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.VirtuallyPreparedVeneers" && item.IsChecked == true) && restorativesAvailable)
            {
                //Virtually prepared Veneer Teeth
                var virtVeneerPage = CreatePageViewModel(++number, reportType);
                var vpvTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                vpvTable.AddColumn(1);
                vpvTable.AddColumn(1);
                vpvTable.AddColumn(1);
                vpvTable.AddColumn(1);

                // Eight rows: 0 header, 1 caption, 2 initial veneer images, 3 caption, 4 ortho
                // veneer images, and 5 to 7 for the TML table. Rows 5 to 7 are always added, so
                // they stay empty when the statistics are off or no veneers are reported.
                vpvTable.AddRow();
                vpvTable.AddRow();
                vpvTable.AddRow(1);
                vpvTable.AddRow();
                vpvTable.AddRow(1);
                vpvTable.AddRow();
                vpvTable.AddRow();
                vpvTable.AddRow();

                vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForVeneer.Header"], 4, 1, null) { ViewModel = typeof(H1) });
                //Initial Veneer teeth
                vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 4, 1));

                // Columns hold, in order: overall view, upper jaw occlusal, close up, upper jaw
                // occlusal close up. Row 4 repeats this order for the ortho variants.
                vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialVeneer), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialVeneerUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialVeneerCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialVeneerUpperJawOcclusalCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                //Ortho Veneer teeth
                vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 4, 1));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoVeneer), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoVeneerUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoVeneerCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpvTable.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoVeneerUpperJawOcclusalCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                // The TML table is optional; without this flag, the page holds only the caption
                // and image rows.
                if (ShowTMLStatisticsDoctorVeneers)
                {
                    // A fresh instance is filled by GetToothReductionInformation through ref. The
                    // crown page below makes its own call, so the data is gathered twice when both
                    // pages are checked.
                    var reductionInfo = new ToothReductionInformation();
                    GetToothReductionInformation(ref reductionInfo);
                    // Table cells are added only when the reduction data reports veneers;
                    // otherwise the page shows the images alone.
                    if (reductionInfo.HasVeneers)
                    {
                        // TML table header spans all four columns in row 5.
                        vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));

                        vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
                        // Volumes are formatted with F0, which rounds to a whole number, and are
                        // followed by the translated unit text.
                        vpvTable.Cells.Add(new TableContentViewModel.Cell(1, 6, reductionInfo.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));

                        // Each figure is shown as a percentage of the initial tooth volume: TML
                        // divided by initial volume, times 100, rounded by F0. Example: initial
                        // 400 and ortho TML 27 give 6.75, shown as 7. A total of zero or less
                        // yields "0" instead of a quotient.
                        string orthoVolume = reductionInfo.TotalInitialToothVolume > 0 ? ((reductionInfo.TotalTmlOrthoVeneers / reductionInfo.TotalInitialToothVolume) * 100).ToString("F0") : "0";
                        string restoVolume = reductionInfo.TotalInitialToothVolume > 0 ? ((reductionInfo.TotalTmlRestoVeneers / reductionInfo.TotalInitialToothVolume) * 100).ToString("F0") : "0";

                        // Row 7 places the restoration-only figure in columns 0 and 1 and the
                        // after-ortho figure in columns 2 and 3. Each value is followed by its
                        // percentage in parentheses.
                        vpvTable.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyVeneers"], 1, 1, typeof(TableHeaderText)));
                        vpvTable.Cells.Add(new TableContentViewModel.Cell(1, 7, reductionInfo.TotalTmlRestoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + restoVolume + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));

                        vpvTable.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoVeneers"], 1, 1, typeof(TableHeaderText)));
                        vpvTable.Cells.Add(new TableContentViewModel.Cell(3, 7, reductionInfo.TotalTmlOrthoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + orthoVolume + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
                    }
                }
            
                virtVeneerPage.Content = vpvTable;
                pages.Add(new Views.Report.Page { DataContext = virtVeneerPage });
            }

            // Crown counterpart of the veneer page, with the same gating, grid and TML table,
            // built from the crown resources and crown totals.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.VirtuallyPreparedCrowns" && item.IsChecked == true) && restorativesAvailable)
            {
                //Virtually prepared Crown Teeth
                var virtCrownPage = CreatePageViewModel(++number, reportType);
                var vpcTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                vpcTable.AddColumn(1);
                vpcTable.AddColumn(1);
                vpcTable.AddColumn(1);
                vpcTable.AddColumn(1);

                // Same eight-row layout as the veneer page; rows 5 to 7 stay empty when no table
                // is added.
                vpcTable.AddRow();
                vpcTable.AddRow();
                vpcTable.AddRow(1);
                vpcTable.AddRow();
                vpcTable.AddRow(1);
                vpcTable.AddRow();
                vpcTable.AddRow();
                vpcTable.AddRow();

                vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationReducedToothForCrown.Header"], 4, 1, null) { ViewModel = typeof(H1) });

                //Initial Crown teeth
                vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 4, 1));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialCrown), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialCrownUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialCrownCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(3, 2, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedInitialCrownUpperJawOcclusalCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                //Ortho Crown teeth
                vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 3, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 4, 1));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoCrown), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(1, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoCrownUpperJawOcclusal), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(2, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoCrownCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));
                vpcTable.Cells.Add(new TableContentViewModel.Cell(3, 4, _contentGenerator.GetImageSource(ReportResourceType.VirtuallyPreparedOrthoCrownUpperJawOcclusalCloseUp), 1, 1, null, alignment: HorizontalAlignment.Center, VerticalAlignment.Center));

                // Controlled by its own flag, independent of the veneer page's flag.
                if (ShowTMLStatisticsDoctorCrowns)
                {
                    var reductionInfo = new ToothReductionInformation();
                    GetToothReductionInformation(ref reductionInfo);
                    // Crown figures appear only when the reduction data reports crowns, even if
                    // veneers exist.
                    if (reductionInfo.HasCrowns)
                    {
                        vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));

                        vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
                        vpcTable.Cells.Add(new TableContentViewModel.Cell(1, 6, reductionInfo.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));

                        // Same percentage rule as for veneers, using the crown totals; a
                        // non-positive initial volume shows "0".
                        string orthoVolume = reductionInfo.TotalInitialToothVolume > 0 ? ((reductionInfo.TotalTmlOrthoCrowns / reductionInfo.TotalInitialToothVolume) * 100).ToString("F0") : "0";
                        string restoVolume = reductionInfo.TotalInitialToothVolume > 0 ? ((reductionInfo.TotalTmlRestoCrowns / reductionInfo.TotalInitialToothVolume) * 100).ToString("F0") : "0";

                        vpcTable.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyCrowns"], 1, 1, typeof(TableHeaderText)));
                        vpcTable.Cells.Add(new TableContentViewModel.Cell(1, 7, reductionInfo.TotalTmlRestoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + restoVolume + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));

                        vpcTable.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoCrowns"], 1, 1, typeof(TableHeaderText)));
                        vpcTable.Cells.Add(new TableContentViewModel.Cell(3, 7, reductionInfo.TotalTmlOrthoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + orthoVolume + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
                    }
                }
                virtCrownPage.Content = vpcTable;
                pages.Add(new Views.Report.Page { DataContext = virtCrownPage });
            }

            // Gated by restorativesAvailable. Produces zero, one or two pages per qualifying tooth
            // rather than one fixed page.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.SingleToothPages" && item.IsChecked == true) && restorativesAvailable)
            {
                // ToList takes a snapshot of the restoration parts before any page is built.
                foreach (var toothPart in _model.Jaw.AllPartsOfType(ToothPartType.Restoration).ToList())
                {
                    // Only parts bound to exactly one non-null tooth yield pages; null parts and
                    // parts spanning several teeth are skipped.
                    if (toothPart is not null && toothPart.Teeth.Count == 1 && toothPart.Teeth[0] is not null)
                    {
                        var tooth = toothPart.Teeth[0];
                        // The veneer and crown checks are independent, so one tooth can yield both
                        // a veneer page and a crown page, each taking its own page number.
                        if (tooth.ContainsPartTypes(new ToothPartTypeCollection(ToothPartType.OrthoVisibleVeneer, ToothPartType.RestorationVisibleVeneer)))
                        {
                            // Passes the ortho and restoration visible veneer types plus the label
                            // "Veneer"; the crown call below passes the crown types and "Crown".
                            var singleToothVeneerPage = GetSingleToothPageViewModel(tooth, ++number, ToothPartType.OrthoVisibleVeneer, ToothPartType.RestorationVisibleVeneer, "Veneer");
                            pages.Add(new Views.Report.Page { DataContext = singleToothVeneerPage });
                        }

                        if (tooth.ContainsPartTypes(new ToothPartTypeCollection(ToothPartType.OrthoVisibleCrown, ToothPartType.RestorationVisibleCrown)))
                        {
                            var singleToothCrownPage = GetSingleToothPageViewModel(tooth, ++number, ToothPartType.OrthoVisibleCrown, ToothPartType.RestorationVisibleCrown, "Crown");
                            pages.Add(new Views.Report.Page { DataContext = singleToothCrownPage });
                        }
                    }
                }
            }

            // Screenshots come last, after every other section.
            if (ContentListOrthoDoctorReport.Any(item => item.Name == "SmileDesignOrthoReport.Screenshots" && item.IsChecked == true))
            {
                //Screenshots
                foreach (var screenShot in GetSmileCreatorScreenshotsForExport())
                {
                    // One page per screenshot, numbered in turn. An empty screenshot list adds no
                    // page even when the item is checked.
                    var screenshotpage = CreatePageViewModel(++number, reportType);

                    var screenTable = new TableContentViewModel { Orientation = Orientation.Vertical };
                    screenTable.AddColumn(1);
                    screenTable.AddRow();
                    screenTable.AddRow();
                    screenTable.AddRow(1);

                    // Every screenshot page repeats the same header. Row 1 holds the caption and
                    // row 2, the AddRow(1) row, holds the image.
                    screenTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.Screenshots.Header"], 0, 0, typeof(H1)));

                    // The caption is the user's own comment for this screenshot, not a translation
                    // key.
                    screenTable.Cells.Add(new TableContentViewModel.Cell(0, 1, screenShot.UserDefinedCommentForCaption, 1, 1));
                    // ScreenshotData is converted to a WPF image by ImageHelper before it is
                    // placed in the cell.
                    screenTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ImageHelper.ConvertToWpfImage(screenShot.ScreenshotData), 0, 0, null, alignment: HorizontalAlignment.Center));

                    screenshotpage.Content = screenTable;
                    pages.Add(new Views.Report.Page { DataContext = screenshotpage });
                }
            }


            // Set only after every selected section has been appended; an exception partway
            // through leaves it unchanged.
            IsOrthoContentValid = true;

            //// Force a garbage collection - free memory
            GC.Collect();
        }
    }
}
