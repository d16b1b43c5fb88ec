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
	/// Appends the ortho patient report pages the user ticked to pages, in a fixed order: overview,
	/// close-ups, design, facial features, occlusions, tooth-mass-loss veneers and crowns, the
	/// three scans, before/after, then one page per screenshot. Pages already in the collection are
	/// left in place. Moving a section changes both its position and its page number.
	/// </summary>
	public void UpdateOrthoPatientPreview(ref ObservableCollection<Page> pages)
	{
		// Page-number counter. Each page that is actually added takes ++row, so the first added
		// page gets 1 and numbers stay consecutive across only the ticked sections. A section that
		// is unticked or skipped uses no number.
		int row = 0;
		ReportType _reportType3 = ReportType.OrthoPatientReport;
		// Runs once for this report type, before the first page view model is created.
		CalculateWatermarkInfo(_reportType3);
		// Read once, so every page in this build uses the same restorative state for headers,
		// spans, visibility and the tooth-mass-loss gates.
		bool isRestorativesAvailable = IsRestorativesAvailable();
		#region OVERVIEW WITH IMAGES (ortho version)
		// Each section is selected by matching this exact name against a checked entry. An entry
		// that is missing or renamed silently drops the page.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithImages" && item.IsChecked))
		{
			// Only the first overview page asks for the full intro. All later pages pass false.
			PageViewModel PageViewModelOrthoOverview27 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: true);
			// Chooses between the image overview and a table built from the models. Both branches
			// give the page content and use the same page number.
			if (ShowImagesOnOverview)
			{
				// ColumnSpan, LastColumnPosition and RestorativesVisibility are set as a group
				// from isRestorativesAvailable: 2 and 4 with the restorative column shown, 3 and 3
				// with it collapsed. Keep the three in step.
				PageViewModelOrthoOverview27.Content = new PatientReportOverviewPageContentViewModel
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
				TableContentViewModel tableContentViewModel = new TableContentViewModel
				{
					Orientation = Orientation.Horizontal
				};
				// A SelectedTheme of zero gives the light theme with the light logo. Any other
				// value gives the dark theme with the dark logo.
				ReportTheme reportTheme = ((SelectedTheme != 0) ? ReportTheme.DarkTheme(DarkLogoPath) : ReportTheme.LightTheme(LightLogoPath));
				GetModelsOverviewPage(tableContentViewModel, reportTheme);
				PageViewModelOrthoOverview27.Content = tableContentViewModel;
			}
			pages.Add(new Page
			{
				DataContext = PageViewModelOrthoOverview27
			});
		}
		#endregion
		#region OVERVIEW WITH IMAGES CLOSE UPS (ortho version)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithImagesCloseUps" && item.IsChecked))
		{
			PageViewModel PageViewModelOrthoOverviewCloseUps27 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			// Uses the same restorative-dependent span, last-column and visibility trio as the
			// overview page, and it must stay consistent in the same way.
			PageViewModelOrthoOverviewCloseUps27.Content = new PatientReportOverviewCloseUpsPageContentViewModel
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
				DataContext = PageViewModelOrthoOverviewCloseUps27
			});
		}
		#endregion
		#region OVERVIEW DESIGN
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.Design" && item.IsChecked))
		{
			// Row is passed by reference so the numbering done inside GetDesignPageViewModel
			// carries into the pages that follow. Every later section reads row after this call,
			// so the helper has to leave row at the number of the design page it built.
			PageViewModel pageViewModelDesignSO = GetDesignPageViewModel(ref row, _reportType3);
			pages.Add(new Page
			{
				DataContext = pageViewModelDesignSO
			});
		}
		#endregion
		#region FACIAL FEATURES (ORTHO)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.FacialFeatures" && item.IsChecked))
		{
			PageViewModel PageViewModelOrthoOverviewFacial = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel tableContentViewModel2 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			tableContentViewModel2.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel2.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel2.AddRow();
			tableContentViewModel2.AddRow();
			tableContentViewModel2.AddRow(1.0, GridUnitType.Star);
			// Cell arguments are column, row, content, column span and row span, optionally
			// followed by a text style and alignment. The header spans both columns of row 0.
			// Labels go in row 1, and images go in the star row 2, which takes the remaining
			// height.
			tableContentViewModel2.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedFacialFeatures.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedFacialFeatures.Header"], 2, 1, typeof(H1)));
			tableContentViewModel2.Cells.Add(new TableContentViewModel.Cell(0, 1, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.InitialPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"], 1, 1));
			tableContentViewModel2.Cells.Add(new TableContentViewModel.Cell(1, 1, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.AlignmentPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.OrthoOnly.View"], 1, 1));
			tableContentViewModel2.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesInitial), 1, 1, null, HorizontalAlignment.Center));
			tableContentViewModel2.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.FacialFeaturesAligned), 1, 1, null, HorizontalAlignment.Center));
			PageViewModelOrthoOverviewFacial.Content = tableContentViewModel2;
			pages.Add(new Page
			{
				DataContext = PageViewModelOrthoOverviewFacial
			});
		}
		#endregion
		#region OVERVIEW WITH OCCLUSIONS (ORTHO VERSION)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.OverviewWithOcclusions" && item.IsChecked))
		{
			PageViewModel PageViewModelOrthoOcclusions = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel tableContentViewModel3 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			_ = isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"] : ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"];
			// Six equal columns let the same grid hold either three views, each spanning 2 columns
			// (with restoratives), or two views, each spanning 3 columns (without). Spans and
			// start columns must come in matching pairs: 0/2/4 with span 2, or 0/3 with span 3.
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel3.AddColumn(1.0, GridUnitType.Star);
			// Rows are: 0 header, 1 view labels, 2 top occlusion (star), 3 empty spacer, 4 bottom
			// occlusion (star). Row 5 is added only for the colour-map legend.
			tableContentViewModel3.AddRow();
			tableContentViewModel3.AddRow();
			tableContentViewModel3.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel3.AddRow();
			tableContentViewModel3.AddRow(1.0, GridUnitType.Star);
			// This row, the heat-map image choice below and the legend cell all depend on
			// ShowOcclusalColorMapPatientReport. Change them together, or the legend cell will
			// point at a row that does not exist.
			if (ShowOcclusalColorMapPatientReport)
			{
				tableContentViewModel3.AddRow();
			}
			tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithOcclusions.Header"], 6, 1, typeof(H1)));
			#region OCCLUSIONS (ORTHO VERSION)
			// With restoratives there are three views (before, restorative-only, ortho with
			// restorations) at columns 0, 2 and 4. Each picks the heat-map image when the colour
			// map is on.
			if (isRestorativesAvailable)
			{
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 2, 1));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitial), 2, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitial), 2, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.RestoOnlyTreatment"], 2, 1));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(2, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopRestorationsOnly), 2, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(2, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomRestorationsOnlyWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomRestorationsOnly), 2, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(4, 1, ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"], 2, 1));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(4, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoResto), 2, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(4, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoResto), 2, 1, null, HorizontalAlignment.Center));
			}
			else
			{
				// Without restoratives the restorative-only view is left out. Before and ortho
				// each span 3 columns, at columns 0 and 3.
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.Report.Before.View"], 3, 1));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopInitial), 3, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitialWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomInitial), 3, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(3, 1, ConfigBase.Translation["SmileDesign.OrthoReport.Ortho.NoRestorations.View"], 3, 1));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(3, 2, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsTopOrthoResto), 3, 1, null, HorizontalAlignment.Center));
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(3, 4, ShowOcclusalColorMapPatientReport ? _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoRestoWithHeatMap) : _contentGenerator.GetImageSource(ReportResourceType.OcclusionsBottomOrthoResto), 3, 1, null, HorizontalAlignment.Center));
			}
			#endregion
			// The legend spans all six columns in row 5. That row exists only under this same
			// flag.
			if (ShowOcclusalColorMapPatientReport)
			{
				DistanceToAntagonists control = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Scale);
				tableContentViewModel3.Cells.Add(new TableContentViewModel.Cell(0, 5, control, 6, 1, null, HorizontalAlignment.Center));
			}
			PageViewModelOrthoOcclusions.Content = tableContentViewModel3;
			pages.Add(new Page
			{
				DataContext = PageViewModelOrthoOcclusions
			});
		}
		#endregion
		#region TML Veneers
		// This page also needs restoratives. With the box ticked but no restoratives, no page is
		// added and no page number is used.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ToothMassLossMapVeneers" && item.IsChecked) && isRestorativesAvailable)
		{
			PageViewModel pageViewModel = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			// Starts from the struct's default and is filled by reference. Each tooth-mass-loss
			// page fetches its own copy, so the veneers and crowns pages do not share values.
			ToothReductionInformation toothReductionInformation = default(ToothReductionInformation);
			GetToothReductionInformation(ref toothReductionInformation);
			TableContentViewModel tableContentViewModel4 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Columns 0–1 hold the restorative-only views and columns 2–3 the ortho views. Rows
			// are: 0 header, 1 labels, 2 top map and 3 front map (each star 4), 4 legend, 5
			// statistics title, 6 initial volume, 7 the two loss values.
			tableContentViewModel4.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel4.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel4.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel4.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel4.AddRow();
			tableContentViewModel4.AddRow();
			tableContentViewModel4.AddRow(4.0, GridUnitType.Star);
			tableContentViewModel4.AddRow(4.0, GridUnitType.Star);
			tableContentViewModel4.AddRow();
			tableContentViewModel4.AddRow();
			tableContentViewModel4.AddRow();
			tableContentViewModel4.AddRow();
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForVeneerMap.Header"], 4, 1, typeof(H1)));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 2, 1));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopInitialVeneers), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontInitialVeneers), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 2, 1));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopOrthoRestoVeneers), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontOrthoRestoVeneers), 2, 1, null, HorizontalAlignment.Center));
			DistanceToAntagonists control2 = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Veneers);
			tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 4, control2, 4, 1, null, HorizontalAlignment.Center));
			// Statistics need both the setting and at least one veneer. Otherwise rows 5–7 get no
			// cells.
			if (ShowTMLStatisticsPatientVeneers && toothReductionInformation.HasVeneers)
			{
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(1, 6, toothReductionInformation.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));
				// Tooth-mass loss as a whole-number percentage of the initial tooth volume. For
				// example, 50 mm³ removed from 600 mm³ gives 8.33, which prints as "8". When the
				// initial volume is zero or negative the text is "0", which avoids dividing by
				// zero. Note that arg11 holds the ortho value and arg21 the restorative one.
				string arg11 = ((toothReductionInformation.TotalInitialToothVolume > 0.0) ? (toothReductionInformation.TotalTmlOrthoVeneers / toothReductionInformation.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				string arg21 = ((toothReductionInformation.TotalInitialToothVolume > 0.0) ? (toothReductionInformation.TotalTmlRestoVeneers / toothReductionInformation.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				// Label and value pairs sit side by side in row 7: restorative-only in columns
				// 0/1, ortho in columns 2/3.
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyVeneers"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(1, 7, toothReductionInformation.TotalTmlRestoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + arg21 + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoVeneers"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel4.Cells.Add(new TableContentViewModel.Cell(3, 7, toothReductionInformation.TotalTmlOrthoVeneers.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + arg11 + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
			}
			pageViewModel.Content = tableContentViewModel4;
			pages.Add(new Page
			{
				DataContext = pageViewModel
			});
		}
		#endregion
		#region TML Crowns
		// As with veneers, this page is added only when restoratives exist, and only then does it
		// use a page number.
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ToothMassLossMapCrowns" && item.IsChecked) && isRestorativesAvailable)
		{
			PageViewModel pageViewModel2 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			ToothReductionInformation toothReductionInformation2 = default(ToothReductionInformation);
			GetToothReductionInformation(ref toothReductionInformation2);
			TableContentViewModel tableContentViewModel5 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Same 4×8 layout as the veneers page: restorative-only in columns 0–1, ortho in 2–3,
			// maps in rows 2–3, legend in row 4, statistics in rows 5–7.
			tableContentViewModel5.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel5.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel5.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel5.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel5.AddRow();
			tableContentViewModel5.AddRow();
			tableContentViewModel5.AddRow(4.0, GridUnitType.Star);
			tableContentViewModel5.AddRow(4.0, GridUnitType.Star);
			tableContentViewModel5.AddRow();
			tableContentViewModel5.AddRow();
			tableContentViewModel5.AddRow();
			tableContentViewModel5.AddRow();
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForCrownMap.Header"], 4, 1, typeof(H1)));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForResto.View"], 2, 1));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopInitialCrowns), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontInitialCrowns), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(2, 1, ConfigBase.Translation["SmileDesign.OrthoReport.VirtualPreparationCutAwayPartForOrtho.View"], 2, 1));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapTopOrthoRestoCrowns), 2, 1, null, HorizontalAlignment.Center));
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(2, 3, _contentGenerator.GetImageSource(ReportResourceType.TMLHeatMapFrontOrthoRestoCrowns), 2, 1, null, HorizontalAlignment.Center));
			DistanceToAntagonists control3 = GetDistanceToAntagonistsControl(IDistanceToAntagonistVisualizationMode.Veneers);
			tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 4, control3, 4, 1, null, HorizontalAlignment.Center));
			// Statistics need both the setting and at least one crown. Otherwise rows 5–7 get no
			// cells.
			if (ShowTMLStatisticsPatientCrowns && toothReductionInformation2.HasCrowns)
			{
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 5, ConfigBase.Translation["SmileDesignView.Report.TMLTable.Header"], 4, 1));
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 6, ConfigBase.Translation["SmileDesignView.Report.InitialToothVolume"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(1, 6, toothReductionInformation2.TotalInitialToothVolume.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"], 1, 1, typeof(TableDescriptionText)));
				// Same percentage rule as on the veneers page: 50 of 600 prints as "8", and a
				// non-positive initial volume gives "0". Here arg is the ortho value and arg2 the
				// restorative one.
				string arg = ((toothReductionInformation2.TotalInitialToothVolume > 0.0) ? (toothReductionInformation2.TotalTmlOrthoCrowns / toothReductionInformation2.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				string arg2 = ((toothReductionInformation2.TotalInitialToothVolume > 0.0) ? (toothReductionInformation2.TotalTmlRestoCrowns / toothReductionInformation2.TotalInitialToothVolume * 100.0).ToString("F0") : "0");
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(0, 7, ConfigBase.Translation["SmileDesignView.Report.RestorativeOnlyCrowns"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(1, 7, toothReductionInformation2.TotalTmlRestoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + arg2 + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(2, 7, ConfigBase.Translation["SmileDesignView.Report.TMLAfterOrthoCrowns"], 1, 1, typeof(TableHeaderText)));
				tableContentViewModel5.Cells.Add(new TableContentViewModel.Cell(3, 7, toothReductionInformation2.TotalTmlOrthoCrowns.ToString("F0") + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + arg + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")", 1, 1, typeof(TableDescriptionText)));
			}
			pageViewModel2.Content = tableContentViewModel5;
			pages.Add(new Page
			{
				DataContext = pageViewModel2
			});
		}
		#endregion
		#region ACTUAL SITUATION SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.ActualSituationScan" && item.IsChecked))
		{
			PageViewModel pageViewModel3 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel tableContentViewModel6 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Three equal columns and two star rows under an auto header give a 3×2 grid of
			// jaw-scan views.
			tableContentViewModel6.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel6.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel6.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel6.AddRow();
			tableContentViewModel6.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel6.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.ActualSituationScan.Header"], 3, 1, typeof(H1)));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel6.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJaw), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			pageViewModel3.Content = tableContentViewModel6;
			pages.Add(new Page
			{
				DataContext = pageViewModel3
			});
		}
		#endregion
		#region AFTER TREATMENT SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.AfterTreatmentScan" && item.IsChecked))
		{
			PageViewModel pageViewModel4 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel tableContentViewModel7 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Same 3×2 grid as the actual-situation scan, with each view drawn together with the
			// initial model.
			tableContentViewModel7.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel7.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel7.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel7.AddRow();
			tableContentViewModel7.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel7.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AfterTreatmentScan.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AfterTreatmentScan.Header"], 3, 1, typeof(H1)));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithInitialModelFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel7.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithInitialModel), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			pageViewModel4.Content = tableContentViewModel7;
			pages.Add(new Page
			{
				DataContext = pageViewModel4
			});
		}
		#endregion
		#region AFTER ALIGNMENT TREATMENT SCAN (ORTHO TREATMENT)
		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.AfterAlignmentTreatmentScan" && item.IsChecked))
		{
			PageViewModel pageViewModel5 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			TableContentViewModel tableContentViewModel8 = new TableContentViewModel
			{
				Orientation = Orientation.Horizontal
			};
			// Same 3×2 grid, with each view drawn together with the aligned model.
			tableContentViewModel8.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel8.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel8.AddColumn(1.0, GridUnitType.Star);
			tableContentViewModel8.AddRow();
			tableContentViewModel8.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel8.AddRow(1.0, GridUnitType.Star);
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(0, 0, isRestorativesAvailable ? ConfigBase.Translation["SmileDesign.Report.AlignedRestorationsVariousViews.Header"] : ConfigBase.Translation["SmileDesign.Report.NoRestorations.AlignedRestorationsVariousViews.Header"], 3, 1, typeof(H1)));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(0, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelLeft), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(1, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFront), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(2, 1, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelRight), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(0, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFrontTop), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(1, 2, _contentGenerator.GetImageSource(ReportResourceType.JawScanWithAlignedModelFrontBottom), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			tableContentViewModel8.Cells.Add(new TableContentViewModel.Cell(2, 2, _contentGenerator.GetImageSource(ReportResourceType.UpperJawWithAlignedModel), 0, 0, null, HorizontalAlignment.Center, VerticalAlignment.Center));
			pageViewModel5.Content = tableContentViewModel8;
			pages.Add(new Page
			{
				DataContext = pageViewModel5
			});
		}
		#endregion
		#region BEFORE AND AFTER WITH SCAN (ORTHO TREATMENT)

		if (ContentListOrthoPatientReport.Any(item => item.Name == "SmileDesignOrthoReport.BeforeAndAfterWithModel" && item.IsChecked))
		{
			PageViewModel pageViewModel6 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
			pageViewModel6.Content = new BeforeAfterWithModelContentViewModel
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
				DataContext = pageViewModel6
			});
		}
		#endregion
		#region SCREENSHOTS

		if (ContentListOrthoPatientReport.Any((PopupElement item) => item.Name == "SmileDesignOrthoReport.Screenshots" && item.IsChecked))
		{
			// One page per screenshot, and each one uses its own page number. If there are no
			// screenshots, a ticked box still adds no page.
			foreach (ScreenshotItemInformation screenshotItem in GetSmileCreatorScreenshotsForExport())
			{
				PageViewModel pageViewModel7 = CreatePageViewModel(++row, _reportType3, needsFullExaggerationIntro: false);
				TableContentViewModel tableContentViewModel9 = new TableContentViewModel
				{
					Orientation = Orientation.Horizontal
				};
				// One column; row 0 is the header, row 1 the user caption, and the star row 2 the
				// image.
				tableContentViewModel9.AddColumn(1.0, GridUnitType.Star);
				tableContentViewModel9.AddRow();
				tableContentViewModel9.AddRow();
				tableContentViewModel9.AddRow(1.0, GridUnitType.Star);
				tableContentViewModel9.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.Report.Screenshots.Header"], 0, 0, typeof(H1)));
				tableContentViewModel9.Cells.Add(new TableContentViewModel.Cell(0, 1, screenshotItem.UserDefinedCommentForCaption, 1, 1));
				tableContentViewModel9.Cells.Add(new TableContentViewModel.Cell(0, 2, ImageHelper.ConvertToWpfImage(screenshotItem.ScreenshotData), 0, 0, null, HorizontalAlignment.Center));
				pageViewModel7.Content = tableContentViewModel9;
				pages.Add(new Page
				{
					DataContext = pageViewModel7
				});
			}
		}
		#endregion
		// Set only after every selected page has been added. If a section throws, this line is not
		// reached.
		IsOrthoContentValid = true;
		// Forces a full, blocking collection on every rebuild, after all pages and their images
		// have been created.
		GC.Collect();
	}

}
