/*
 * Builds the pages of the orthodontic patient report preview and appends them, in a fixed section
 * order, to the caller's page collection. A section is emitted only when an entry with its name is
 * checked in ContentListOrthoPatientReport, and the two tooth-mass-loss sections also need
 * restoratives to be available. One row counter is handed to each page as it is created, including
 * one page per exported screenshot. The restorative flag switches headers, captions, visibility
 * and grid spans throughout. Most pages are grids of translated text and generated images placed
 * by column and row, held in a PageViewModel that becomes a Page's DataContext.
 */
using DentalConfig;
using DentalData;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using Page = DentalProcessorControls.SmileDesign.Views.Report.Page;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

public partial class ReportPageViewModel : WizardStepBase
{
	/// <summary>
	/// Only appends to pages, so existing entries stay in place and the caller decides whether to
	/// clear the collection first. The ref modifier would let the reference be replaced, but the
	/// body only calls Add. The ortho content is marked valid at the end even when no section was
	/// selected.
	/// </summary>
	public void UpdateOrthoPatientPreview(ref ObservableCollection<Page> pages)
	{
		// Page counter that starts at 0 and is pre-incremented as each page is created, so the
		// first page built gets 1. If the overview sections are unchecked, whichever page comes
		// first still gets 1, and every screenshot takes its own number.
		int row = 0;
		// Every page in this method is created for OrthoPatientReport, and the same value goes to
		// the watermark calculation and to each page view model.
		ReportType _reportType3 = ReportType.OrthoPatientReport;
		// Runs once, before any page of this report is created.
		CalculateWatermarkInfo(_reportType3);
		// Read once and reused by every section. It picks the with-restorations or NoRestorations
		// translation keys, hides the restorative image column, changes grid spans and gates both
		// tooth-mass-loss pages.
		bool isRestorativesAvailable = IsRestorativesAvailable();
		#region OVERVIEW WITH IMAGES (ortho version)
		// Section test used throughout: Any is true when at least one entry with this exact name
		// is checked. An empty list or only unchecked entries skips the section, and duplicate
		// entries with one checked still give a single page.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithImages" && item.IsChecked))
		{
			// Only this overview page asks for the full exaggeration intro; every other page
			// passes false. If this section is unchecked, no page in the report requests it.
			PageViewModel overviewPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: true);
			// Chooses between an image layout built from generated before and preview renders and
			// a model table filled by GetModelsOverviewPage.
			if (ShowImagesOnOverview)
			{
				// The restorative flag drives three linked values: with restoratives the resto
				// column is visible with ColumnSpan 2 and LastColumnPosition 4, without it the
				// column is collapsed and both are 3. BeforeTreatment passes two resource types,
				// smile and retracted, in one call.
				overviewPage.Content = new PatientReportOverviewPageContentViewModel
				{
					Header = (isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImages.Header"] : ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImages.Header"]),
					AlignmentHeader = (isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"] : ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"]),
					Orientation = Orientation.Horizontal,
					BeforeTreatment = _contentGenerator.GetImageSource(ReportResourceType.SmileBeforeTreatment, ReportResourceType.RetractedBeforeTreatment),
					PreviewOnlyResto = _contentGenerator.GetImageSource(ReportResourceType.Preview),
					PreviewWithOrthoResto = _contentGenerator.GetImageSource(ReportResourceType.PreviewWithOrthoResto),
					RestorativesVisibility = ((!isRestorativesAvailable) ? Visibility.Collapsed : Visibility.Visible),
					ColumnSpan = (isRestorativesAvailable ? 2 : 3),
					LastColumnPosition = (isRestorativesAvailable ? 4 : 3)
				};
			}
			else
			{
				TableContentViewModel overviewTable = new TableContentViewModel
				{
					Orientation = Orientation.Horizontal
				};
				// Any non-zero SelectedTheme gives the dark theme with the dark logo; only zero
				// gives the light theme with the light logo.
				ReportTheme reportTheme = ((SelectedTheme != 0) ? ReportTheme.DarkTheme(DarkLogoPath) : ReportTheme.LightTheme(LightLogoPath));
				// Fills overviewTable in place using the theme; the table is assigned to the page
				// only after it has been filled.
				GetModelsOverviewPage(overviewTable, reportTheme);
				overviewPage.Content = overviewTable;
			}
			// Each page view model goes into a new Page as its DataContext. The order of these Add
			// calls is the page order of the report.
			pages.Add(new Page
			{
				DataContext = overviewPage
			});
		}
		#endregion
		#region OVERVIEW WITH IMAGES CLOSE UPS (ortho version)
		// Same pattern as the overview page but with mouth close-ups. Realistic and plain variants
		// of each of the three states are supplied, and visibility and spans follow the same
		// restorative rule.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithImagesCloseUps" && item.IsChecked))
		{
			PageViewModel closeUpsPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			closeUpsPage.Content = new PatientReportOverviewCloseUpsPageContentViewModel
			{
				Header = (isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithImagesCloseUps.Header"] : ConfigBase.Translation["SmileDesign.OrthoReport.NoRestorations.OverviewWithImagesCloseUps.Header"]),
				AlignmentHeader = (isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"] : ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"]),
				Orientation = Orientation.Horizontal,
				MouthBeforeTreatmentRealistic = _contentGenerator.GetImageSource(ReportResourceType.MouthSmileBeforeTreatmentRealistic, ReportResourceType.MouthRetractedBeforeTreatment),
				MouthPreviewOnlyRestoRealistic = _contentGenerator.GetImageSource(ReportResourceType.MouthPreviewRealistic),
				MouthPreviewWithOrthoRestoRealistic = _contentGenerator.GetImageSource(ReportResourceType.MouthPreviewWithOrthoRestoRealistic),
				MouthBeforeTreatment = _contentGenerator.GetImageSource(ReportResourceType.MouthSmileBeforeTreatment, ReportResourceType.MouthRetractedBeforeTreatment),
				MouthPreviewOnlyResto = _contentGenerator.GetImageSource(ReportResourceType.MouthPreview),
				MouthPreviewWithOrthoResto = _contentGenerator.GetImageSource(ReportResourceType.MouthPreviewWithOrthoResto),
				RestorativesVisibility = (isRestorativesAvailable ? Visibility.Visible : Visibility.Collapsed),
				ColumnSpan = (isRestorativesAvailable ? 2 : 3),
				LastColumnPosition = (isRestorativesAvailable ? 4 : 3)
			};
			pages.Add(new Page
			{
				DataContext = closeUpsPage
			});
		}
		#endregion
		#region OVERVIEW DESIGN
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.Design" && item.IsChecked))
		{
			// The design page is built by a separate method. row is passed by reference so that
			// method can advance the shared counter, and later pages continue from whatever value
			// it leaves.
			PageViewModel designPage = GetDesignPageViewModel(ref row, _reportType3);
			pages.Add(new Page
			{
				DataContext = designPage
			});
		}
		#endregion
		#region FACIAL FEATURES (ORTHO)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.FacialFeatures" && item.IsChecked))
		{
			PageViewModel facialFeaturesPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			// Two equal star columns and three rows: an auto header row, an auto caption row and a
			// star image row that takes the remaining height. Cells are given column, row,
			// content, then column span and row span, so the H1 header spans both columns.
			TableContentViewModel facialFeaturesTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			facialFeaturesTable.AddColumn(1.0, GridUnitType.Star);
			facialFeaturesTable.AddColumn(1.0, GridUnitType.Star);
			facialFeaturesTable.AddRow();
			facialFeaturesTable.AddRow();
			facialFeaturesTable.AddRow(1.0, GridUnitType.Star);
			facialFeaturesTable.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.Header"], 2, 1, typeof(H1)));
			// Captions switch between initial/alignment plan wording and initial-only/ortho-only
			// wording on the restorative flag. The images below are the same in both cases,
			// initial at column 0 and aligned at column 1 of row 2.
			facialFeaturesTable.Cells.Add(new TableContentViewModel.Cell(0, 1, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.InitialPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"], 1, 1));
			facialFeaturesTable.Cells.Add(new TableContentViewModel.Cell(1, 1, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.AlignmentPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.OrthoOnly.View"], 1, 1));
			facialFeaturesTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesInitial), 1, 1, null, HorizontalAlignment.Center));
			facialFeaturesTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesAligned), 1, 1, null, HorizontalAlignment.Center));
			facialFeaturesPage.Content = facialFeaturesTable;
			pages.Add(new Page
			{
				DataContext = facialFeaturesPage
			});
		}
		#endregion
		#region OVERVIEW WITH OCCLUSIONS (ORTHO VERSION)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithOcclusions" && item.IsChecked))
		{
			PageViewModel occlusionsPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel occlusionsTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			_ = isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"] : ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"];
			// Six equal columns let the grid hold either three image pairs 2 columns wide (with
			// restoratives) or two halves 3 columns wide (without). Rows are 0 header, 1 captions,
			// 2 upper images (star), 3 auto, 4 lower images (star).
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddColumn(1.0, GridUnitType.Star);
			occlusionsTable.AddRow();
			occlusionsTable.AddRow();
			occlusionsTable.AddRow(1.0, GridUnitType.Star);
			occlusionsTable.AddRow();
			occlusionsTable.AddRow(1.0, GridUnitType.Star);
			// A sixth row is added only with the colour map, and the legend placed at row 5 is
			// added under the same condition, so the legend never targets a row the grid lacks.
			if (ShowOcclusalColorMapPatientReport)
			{
				occlusionsTable.AddRow();
			}
			occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.Header"], 6, 1, typeof(H1)));
			#region OCCLUSIONS (ORTHO VERSION)
			// With restoratives, the before, resto-only and ortho-plus-resto groups start at
			// columns 0, 2 and 4, each 2 wide, 6 in total.
			if (isRestorativesAvailable)
			{
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 2, 1));
				// Each image takes the heat-map resource when ShowOcclusalColorMapPatientReport is
				// set and the plain render otherwise. Top views go in row 2 and bottom views in
				// row 4.
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitial), 2, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitial), 2, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.RestoOnlyTreatment"], 2, 1));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(2, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopRestorationsOnly), 2, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(2, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomRestorationsOnly), 2, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(4, 1, ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"], 2, 1));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(4, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoResto), 2, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(4, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoResto), 2, 1, null, HorizontalAlignment.Center));
			}
			else
			{
				// Without restoratives only two states are shown, at columns 0 and 3, each 3 wide.
				// The second group uses the OrthoResto image resources under the no-restorations
				// caption.
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 3, 1));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitial), 3, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitial), 3, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(3, 1, ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"], 3, 1));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(3, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoResto), 3, 1, null, HorizontalAlignment.Center));
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(3, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoResto), 3, 1, null, HorizontalAlignment.Center));
			}
			#endregion
			if (ShowOcclusalColorMapPatientReport)
			{
				// Scale-mode legend spanning all six columns in the optional last row.
				DistanceToAntagonists occlusionsLegend = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Scale);
				occlusionsTable.Cells.Add(new TableContentViewModel.Cell(0, 5, occlusionsLegend, 6, 1, null, HorizontalAlignment.Center));
			}
			occlusionsPage.Content = occlusionsTable;
			pages.Add(new Page
			{
				DataContext = occlusionsPage
			});
		}
		#endregion
		#region TML Veneers
		// Skipped without restoratives even when the entry is checked.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ToothMassLossMapVeneers" && item.IsChecked) && isRestorativesAvailable)
		{
			PageViewModel veneersMassLossPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			// Starts from the default value and is filled through the ref call. The crowns section
			// fetches its own copy the same way.
			ToothReductionInformation veneersReduction = default(ToothReductionInformation);
			GetToothReductionInformation(ref veneersReduction);
			TableContentViewModel veneersMassLossTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Four equal columns and eight rows: 0 header, 1 captions, 2 and 3 top and front heat
			// maps weighted 4 star each, 4 legend, 5 to 7 statistics. Rows 5 to 7 are added even
			// when the statistics block is not shown, and then they hold no cells.
			veneersMassLossTable.AddColumn(1.0, GridUnitType.Star);
			veneersMassLossTable.AddColumn(1.0, GridUnitType.Star);
			veneersMassLossTable.AddColumn(1.0, GridUnitType.Star);
			veneersMassLossTable.AddColumn(1.0, GridUnitType.Star);
			veneersMassLossTable.AddRow();
			veneersMassLossTable.AddRow();
			veneersMassLossTable.AddRow(4.0, GridUnitType.Star);
			veneersMassLossTable.AddRow(4.0, GridUnitType.Star);
			veneersMassLossTable.AddRow();
			veneersMassLossTable.AddRow();
			veneersMassLossTable.AddRow();
			veneersMassLossTable.AddRow();
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForVeneerMap.Header"], 4, 1, typeof(H1)));
			// Each view caption and its images span two columns, restorative-only at column 0 and
			// ortho at column 2. The top heat map goes in row 2 and the front heat map in row 3.
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 2, 1));
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopInitialVeneers), 2, 1, null, HorizontalAlignment.Center));
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontInitialVeneers), 2, 1, null, HorizontalAlignment.Center));
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 2, 1));
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopOrthoRestoVeneers), 2, 1, null, HorizontalAlignment.Center));
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontOrthoRestoVeneers), 2, 1, null, HorizontalAlignment.Center));
			// Veneers-mode legend across all four columns in row 4.
			DistanceToAntagonists veneersLegend = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Veneers);
			veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 4, veneersLegend, 4, 1, null, HorizontalAlignment.Center));
			// Statistics need both the display setting and HasVeneers; otherwise the page shows
			// only the maps and the legend.
			if (ShowTMLStatisticsPatientVeneers && veneersReduction.HasVeneers)
			{
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
				// F0 rounds to a whole number in the current culture, and the unit text is
				// appended with no separator, so 600.4 becomes "600" followed by the translated
				// unit.
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(1, 6, veneersReduction.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));
				// Tooth-mass loss as a whole-number percentage of the initial tooth volume. For
				// example, 50 mm³ removed from 600 mm³ gives 8.33, which prints as "8". When the
				// initial volume is zero or negative the text is "0", which avoids dividing by
				// zero. Note that orthoVeneersLossPercent holds the ortho value and restoVeneersLossPercent the restorative one.
				string orthoVeneersLossPercent = ((veneersReduction.TotalInitialToothVolume > 0.0) ? (veneersReduction.TotalTmlOrthoVeneers / veneersReduction.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				string restoVeneersLossPercent = ((veneersReduction.TotalInitialToothVolume > 0.0) ? (veneersReduction.TotalTmlRestoVeneers / veneersReduction.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				// Row 7 holds two header/value pairs, restorative-only at columns 0 and 1 and
				// after-ortho at columns 2 and 3. Each value reads volume, unit, then the
				// percentage in parentheses with the mass-of-initial-tooth text, e.g. 50 of 600
				// gives "50", the unit, " (8", the text and ")".
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyVeneers"], 1, 1, typeof(TableHeaderText)));
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(1, 7, veneersReduction.TotalTmlRestoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + restoVeneersLossPercent + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoVeneers"], 1, 1, typeof(TableHeaderText)));
				veneersMassLossTable.Cells.Add(new TableContentViewModel.Cell(3, 7, veneersReduction.TotalTmlOrthoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + orthoVeneersLossPercent + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
			}
			veneersMassLossPage.Content = veneersMassLossTable;
			pages.Add(new Page
			{
				DataContext = veneersMassLossPage
			});
		}
		#endregion
		#region TML Crowns
		// Mirrors the veneers page with the crown resources, the crown header key, HasCrowns and
		// ShowTMLStatisticsPatientCrowns. Grid rows, columns and cell positions are identical, and
		// the page is likewise skipped without restoratives.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ToothMassLossMapCrowns" && item.IsChecked) && isRestorativesAvailable)
		{
			PageViewModel crownsMassLossPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			ToothReductionInformation crownsReduction = default(ToothReductionInformation);
			GetToothReductionInformation(ref crownsReduction);
			TableContentViewModel crownsMassLossTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			crownsMassLossTable.AddColumn(1.0, GridUnitType.Star);
			crownsMassLossTable.AddColumn(1.0, GridUnitType.Star);
			crownsMassLossTable.AddColumn(1.0, GridUnitType.Star);
			crownsMassLossTable.AddColumn(1.0, GridUnitType.Star);
			crownsMassLossTable.AddRow();
			crownsMassLossTable.AddRow();
			crownsMassLossTable.AddRow(4.0, GridUnitType.Star);
			crownsMassLossTable.AddRow(4.0, GridUnitType.Star);
			crownsMassLossTable.AddRow();
			crownsMassLossTable.AddRow();
			crownsMassLossTable.AddRow();
			crownsMassLossTable.AddRow();
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForCrownMap.Header"], 4, 1, typeof(H1)));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 2, 1));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopInitialCrowns), 2, 1, null, HorizontalAlignment.Center));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontInitialCrowns), 2, 1, null, HorizontalAlignment.Center));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 2, 1));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopOrthoRestoCrowns), 2, 1, null, HorizontalAlignment.Center));
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontOrthoRestoCrowns), 2, 1, null, HorizontalAlignment.Center));
			DistanceToAntagonists crownsPageLegend = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Veneers);
			crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 4, crownsPageLegend, 4, 1, null, HorizontalAlignment.Center));
			// Statistics need both the crowns display setting and HasCrowns.
			if (ShowTMLStatisticsPatientCrowns && crownsReduction.HasCrowns)
			{
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(1, 6, crownsReduction.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));
				// Same percentage rule as on the veneers page: 50 of 600 prints as "8", and a
				// non-positive initial volume gives "0". Here orthoCrownsLossPercent is the ortho value and restoCrownsLossPercent the
				// restorative one.
				string orthoCrownsLossPercent = ((crownsReduction.TotalInitialToothVolume > 0.0) ? (crownsReduction.TotalTmlOrthoCrowns / crownsReduction.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				string restoCrownsLossPercent = ((crownsReduction.TotalInitialToothVolume > 0.0) ? (crownsReduction.TotalTmlRestoCrowns / crownsReduction.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				// Same two header/value pairs as on the veneers page, fed from the crown totals.
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyCrowns"], 1, 1, typeof(TableHeaderText)));
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(1, 7, crownsReduction.TotalTmlRestoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + restoCrownsLossPercent + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoCrowns"], 1, 1, typeof(TableHeaderText)));
				crownsMassLossTable.Cells.Add(new TableContentViewModel.Cell(3, 7, crownsReduction.TotalTmlOrthoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + orthoCrownsLossPercent + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
			}
			crownsMassLossPage.Content = crownsMassLossTable;
			pages.Add(new Page
			{
				DataContext = crownsMassLossPage
			});
		}
		#endregion
		#region ACTUAL SITUATION SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ActualSituationScan" && item.IsChecked))
		{
			PageViewModel actualSituationScanPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel actualSituationScanTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Three equal columns with an auto header row and two star image rows. Row 1 holds the
			// left, front and right views, and row 2 holds front-top, front-bottom and upper jaw.
			actualSituationScanTable.AddColumn(1.0, GridUnitType.Star);
			actualSituationScanTable.AddColumn(1.0, GridUnitType.Star);
			actualSituationScanTable.AddColumn(1.0, GridUnitType.Star);
			actualSituationScanTable.AddRow();
			actualSituationScanTable.AddRow(1.0, GridUnitType.Star);
			actualSituationScanTable.AddRow(1.0, GridUnitType.Star);
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Header"], 3, 1, typeof(H1)));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJaw), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			actualSituationScanPage.Content = actualSituationScanTable;
			pages.Add(new Page
			{
				DataContext = actualSituationScanPage
			});
		}
		#endregion
		#region AFTER TREATMENT SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.AfterTreatmentScan" && item.IsChecked))
		{
			PageViewModel afterTreatmentScanPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel afterTreatmentScanTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			afterTreatmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterTreatmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterTreatmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterTreatmentScanTable.AddRow();
			afterTreatmentScanTable.AddRow(1.0, GridUnitType.Star);
			afterTreatmentScanTable.AddRow(1.0, GridUnitType.Star);
			// Uses the JawScanWithInitialModel renders in the same three-by-two layout as the scan
			// page above. Only the header depends on the restorative flag.
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AfterTreatmentScan.Header"], 3, 1, typeof(H1)));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithInitialModel), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterTreatmentScanPage.Content = afterTreatmentScanTable;
			pages.Add(new Page
			{
				DataContext = afterTreatmentScanPage
			});
		}
		#endregion
		#region AFTER ALIGNMENT TREATMENT SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.AfterAlignmentTreatmentScan" && item.IsChecked))
		{
			PageViewModel afterAlignmentScanPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel afterAlignmentScanTable = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			afterAlignmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterAlignmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterAlignmentScanTable.AddColumn(1.0, GridUnitType.Star);
			afterAlignmentScanTable.AddRow();
			afterAlignmentScanTable.AddRow(1.0, GridUnitType.Star);
			afterAlignmentScanTable.AddRow(1.0, GridUnitType.Star);
			// Same layout again with the aligned-model renders and a header chosen by the
			// restorative flag.
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedRestorationsVariousViews.Header"], 3, 1, typeof(H1)));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanTable.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithAlignedModel), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			afterAlignmentScanPage.Content = afterAlignmentScanTable;
			pages.Add(new Page
			{
				DataContext = afterAlignmentScanPage
			});
		}
		#endregion
		#region BEFORE AND AFTER WITH SCAN (ORTHO TREATMENT)

		if (ContentListOrthoPatientReport.Any(item => item.Name == "SmileDesignOrthoReport.BeforeAndAfterWithModel" && item.IsChecked))
		{
			PageViewModel beforeAfterPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			// Uses a dedicated view model rather than a table. It carries the preview render and
			// the front, left and right views as plain jaw scans and as jaw scans with the aligned
			// model.
			beforeAfterPage.Content = new BeforeAfterWithModelContentViewModel
			{
				HeaderText = (isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.BeforeAndAfterWithAlignedModel.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.BeforeAndAfterWithAlignedModel.Header"]),
				After = _contentGenerator.GetImageSource(ReportResourceType.Preview),
				Before = _contentGenerator.GetImageSource(default(ReportResourceType)),
				JawScanFront = _contentGenerator.GetImageSource(ReportResourceType.JawScanFront),
				JawScanLeft = _contentGenerator.GetImageSource(ReportResourceType.JawScanLeft),
				JawScanRight = _contentGenerator.GetImageSource(ReportResourceType.JawScanRight),
				JawScanWithModelFront = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFront),
				JawScanWithModelLeft = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelLeft),
				JawScanWithModelRight = _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelRight),
				Orientation = Orientation.Horizontal
			};
			pages.Add(new Page
			{
				DataContext = beforeAfterPage
			});
		}
		#endregion
		#region SCREENSHOTS

		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.Screenshots" && item.IsChecked))
		{
			// One page per returned screenshot, each taking its own row number. If the list is
			// empty, the checked section adds no page.
			foreach (ScreenshotItemInformation screenshotItem in GetSmileCreatorScreenshotsForExport())
			{
				PageViewModel screenshotPage = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
				TableContentViewModel screenshotTable = new TableContentViewModel
				{
					Orientation = Orientation.Horizontal
				};
				// Single star column. The rows are the header, a caption holding the user's
				// comment, and the image filling the remaining height.
				screenshotTable.AddColumn(1.0, GridUnitType.Star);
				screenshotTable.AddRow();
				screenshotTable.AddRow();
				screenshotTable.AddRow(1.0, GridUnitType.Star);
				screenshotTable.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.Screenshots.Header"], 0, 0, typeof(H1)));
				screenshotTable.Cells.Add(new TableContentViewModel.Cell(0, 1, screenshotItem.UserDefinedCommentForCaption, 1, 1));
				// The stored screenshot data is converted to a WPF image for each page.
				screenshotTable.Cells.Add(new TableContentViewModel.Cell(0, 2, ImageHelper.ConvertToWpfImage(screenshotItem.ScreenshotData), 0, 0, null, HorizontalAlignment.Center));
				screenshotPage.Content = screenshotTable;
				pages.Add(new Page
				{
					DataContext = screenshotPage
				});
			}
		}
		#endregion
		// Set after all sections have run, whether or not any page was added.
		IsOrthoContentValid = true;
		// Requests a full garbage collection once all image sources for the report have been
		// created. It runs on every call.
		GC.Collect();
	}

}
