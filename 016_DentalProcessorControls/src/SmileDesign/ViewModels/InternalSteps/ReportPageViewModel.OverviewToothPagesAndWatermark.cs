/*
 * Builds parts of the report for the smile-design wizard step and prepares its draft watermark.
 * The models-overview method colours a compact tooth chart by each tooth's movement state. It
 * labels crown and veneer teeth, adds legend rows only for the states that occur, and lays chart,
 * legend and three situation images on a twelve-column grid. The single-tooth method turns three
 * part volumes into mass-loss figures and picks cut-view images by reconstruction kind. Before a
 * report is made, a dialog can stop the flow and open the screenshot editor.
 * CalculateWatermarkInfo picks an orientation and paper size, then UpdateWatermarkScaling shrinks
 * the text until it fits and sets _watermarkFontSize and _watermarkMargins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using System.Windows.Threading;
using static DentalData.ScreenshotItemInformation;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Fills the given table with the overview page. The tooth loop runs first and sets the
        /// has-legend flags, and the legend cells further down read those flags, so the grid part
        /// must stay after the loop.
        /// </summary>
        private void GetModelsOverviewPage(TableContentViewModel content, ReportTheme selectedTheme)
        {
            // Shrinks the chart to 90% in both directions, with its scale centre at (1, 1).
            ScaleTransform renderTransform = new ScaleTransform(0.9, 0.9, 1.0, 1.0);
            // The chart only displays state: jaw buttons are hidden, several teeth may be marked
            // at once, and hit testing is off so clicks on the report page do nothing.
            ToothSelectionControlCompact toothSelectionControlCompact = new ToothSelectionControlCompact
            {
                Foreground = (Brush)new SolidColorBrush(selectedTheme.Foreground),
                ButtonMouseOver = (Brush)Application.Current.TryFindResource("PrimaryHueMidBrush"),
                TeethImageVisibility = System.Windows.Visibility.Visible,
                JawSelectionButtonsVisibility = System.Windows.Visibility.Collapsed,
                IsSingleSelectionMode = false,
                IsHitTestVisible = false,
                RenderTransform = (Transform)renderTransform
            };
            ConfigBase.ColorParams.TryGetBrushFromXamlOrConfig("SmileDesign.Report.NotAvailableToothSelectionColor", out var notAvailableBrush);
            ConfigBase.ColorParams.TryGetBrushFromXamlOrConfig("SmileDesign.Report.NotMovableInvisalignToothSelectionColor", out var notMovableInvisalignBrush);
            ConfigBase.ColorParams.TryGetBrushFromXamlOrConfig("SmileDesign.Report.NotMovablePatientToothSelectionColor", out var notMovablePatientBrush);
            ConfigBase.ColorParams.TryGetBrushFromXamlOrConfig("SmileDesign.Report.MovedTeethToothSelectionColor", out var movedTeethBrush);
            // Every tooth starts in the not-available colour. The loop below recolours or clears
            // each tooth of _model.Jaw.Teeth, so only teeth the loop never visits keep this
            // colour.
            toothSelectionControlCompact.SetAllTeethRecolorBrush(notAvailableBrush);
            // All legend swatches share this size and half opacity.
            int legendSwatchSize = 15;
            double legendSwatchOpacity = 0.5;
            Ellipse movedTeethSwatch = new Ellipse
            {
                Width = legendSwatchSize,
                Height = legendSwatchSize
            };
            movedTeethSwatch.Fill = movedTeethBrush;
            movedTeethSwatch.Opacity = legendSwatchOpacity;
            Ellipse notMovedSwatch = new Ellipse
            {
                Width = legendSwatchSize,
                Height = legendSwatchSize
            };
            // With no fill and only a stroke, this swatch shows as an outline circle.
            notMovedSwatch.Fill = null;
            notMovedSwatch.Stroke = notAvailableBrush;
            notMovedSwatch.Opacity = legendSwatchOpacity;
            Ellipse notMovableInvisalignSwatch = new Ellipse
            {
                Width = legendSwatchSize,
                Height = legendSwatchSize
            };
            notMovableInvisalignSwatch.Fill = notMovableInvisalignBrush;
            notMovableInvisalignSwatch.Opacity = legendSwatchOpacity;
            Ellipse notMovablePatientSwatch = new Ellipse
            {
                Width = legendSwatchSize,
                Height = legendSwatchSize
            };
            notMovablePatientSwatch.Fill = notMovablePatientBrush;
            notMovablePatientSwatch.Opacity = legendSwatchOpacity;
            Ellipse notAvailableSwatch = new Ellipse
            {
                Width = legendSwatchSize,
                Height = legendSwatchSize
            };
            notAvailableSwatch.Fill = notAvailableBrush;
            notAvailableSwatch.Opacity = legendSwatchOpacity;
            // Each flag turns true once some tooth has that state, and only those states get
            // legend rows. The not-available row is added in any case.
            bool hasCrownLegend = false;
            bool hasVeneerLegend = false;
            bool hasNotMovableInvisalignLegend = false;
            bool hasNotMovablePatientLegend = false;
            bool hasMovedTeethLegend = false;
            bool hasNotMovedLegend = false;
            foreach (Tooth tooth in _model.Jaw.Teeth)
            {
                // The label is built up from crown and veneer. A tooth with both finish-line kinds
                // gets "C/V", crown only gets "C", veneer only gets "V", and a tooth with neither
                // gets no label.
                string toothLabel = string.Empty;
                // Tests the tooth against both the plain and the ortho crown finish-line part
                // types.
                if (tooth.ContainsPartTypes(new ToothPartTypeCollection(new ToothPartType[2]
                {
                    ToothPartType.TOOTH_PART_TYPE_CROWN_TOOTH_FINISH_LINE,
                    ToothPartType.TOOTH_PART_TYPE_ORTHO_CROWN_TOOTH_FINISH_LINE
                })))
                {
                    toothLabel = "C";
                    hasCrownLegend = true;
                }

                if (tooth.ContainsPartTypes(new ToothPartTypeCollection(new ToothPartType[2]
                {
                    ToothPartType.TOOTH_PART_TYPE_VENEER_TOOTH_FINISH_LINE,
                    ToothPartType.TOOTH_PART_TYPE_ORTHO_VENEER_TOOTH_FINISH_LINE
                })))
                {
                    // Appends "/V" when a crown label is already there, so "C" becomes "C/V".
                    toothLabel = ((toothLabel != string.Empty) ? (toothLabel + "/V") : "V");
                    hasVeneerLegend = true;
                }

                if (toothLabel != string.Empty)
                {
                    toothSelectionControlCompact.SetToothLabelContent(tooth.ToothNumber, toothLabel);
                }

                OrthoMoveableToothMode orthoMoveableToothModeFromToothParameters = DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(tooth);
                // A null answer from the data manager counts as not moved.
                bool hasBeenMoved = DataManager.HasOrthoToothBeenMoved(tooth) ?? false;
                // Moved takes priority over overlay and not-movable mode. Only overlay teeth that
                // have not moved get the not-movable patient colour, and only not-movable ones
                // that have not moved get the not-movable aligner colour.
                if (orthoMoveableToothModeFromToothParameters == OrthoMoveableToothMode.OVERLAY_MODE && !hasBeenMoved)
                {
                    toothSelectionControlCompact.SetToothRecolorBrush(tooth.ToothNumber, notMovablePatientBrush);
                    hasNotMovablePatientLegend = true;
                }
                else if (orthoMoveableToothModeFromToothParameters == OrthoMoveableToothMode.NotMoveable && !hasBeenMoved)
                {
                    toothSelectionControlCompact.SetToothRecolorBrush(tooth.ToothNumber, notMovableInvisalignBrush);
                    hasNotMovableInvisalignLegend = true;
                }
                else if (hasBeenMoved)
                {
                    toothSelectionControlCompact.SetToothRecolorBrush(tooth.ToothNumber, movedTeethBrush);
                    hasMovedTeethLegend = true;
                }
                else
                {
                    // A cleared tooth is drawn without recolouring. Its legend entry is the
                    // outline-only circle (notMovedSwatch), stroked in the not-available colour.
                    toothSelectionControlCompact.ClearToothRecolorBrush(tooth.ToothNumber);
                    hasNotMovedLegend = true;
                }
            }

            // Twelve equal star columns. The header spans all twelve, the chart takes columns 0–7,
            // and the legend uses column 8 for its symbol and columns 9–11 for its text.
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            content.AddColumn(1.0, GridUnitType.Star);
            // Rows 0–7 hold the header and the chart rows. Row 8 is a fixed 10-unit spacer, row 9
            // carries the image captions, and row 10 is a fixed 110-unit image row.
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow();
            content.AddRow(10.0);
            content.AddRow();
            content.AddRow(110.0);
            // The header sits in row 0, spans all twelve columns, and is shown through the H1 view
            // model.
            content.Cells.Add(new TableContentViewModel.Cell(0, 0, ConfigBase.Translation["SmileDesign.OrthoReport.OverviewWithToothBow.Header"], 12, 1, null, HorizontalAlignment.Left, VerticalAlignment.Top)
            {
                ViewModel = typeof(H1)
            });
            if (hasCrownLegend)
            {
                // Crown and veneer legend rows show a text abbreviation in column 8 rather than a
                // coloured swatch.
                content.Cells.Add(new TableContentViewModel.Cell(8, 1, ConfigBase.Translation["SmileDesign.OrthoReport.CrownLegend"], 1, 1, typeof(H3), HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 1, ConfigBase.Translation["SmileDesign.OrthoReport.CrownLegendDefinition"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            if (hasVeneerLegend)
            {
                content.Cells.Add(new TableContentViewModel.Cell(8, 2, ConfigBase.Translation["SmileDesign.OrthoReport.VeneerLegend"], 1, 1, typeof(H3), HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 2, ConfigBase.Translation["SmileDesign.OrthoReport.VeneerLegendDefinition"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            if (hasNotMovableInvisalignLegend)
            {
                // Each state keeps its own fixed legend row (3 to 6), so a missing state leaves an
                // empty row instead of moving the rows below it up.
                content.Cells.Add(new TableContentViewModel.Cell(8, 3, notMovableInvisalignSwatch, 1, 1, null, HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 3, ConfigBase.Translation["SmileDesign.OrthoReport.NotMovableInvisalign"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            if (hasNotMovablePatientLegend)
            {
                content.Cells.Add(new TableContentViewModel.Cell(8, 4, notMovablePatientSwatch, 1, 1, null, HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 4, ConfigBase.Translation["SmileDesign.OrthoReport.NotMovablePatient"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            if (hasMovedTeethLegend)
            {
                content.Cells.Add(new TableContentViewModel.Cell(8, 5, movedTeethSwatch, 1, 1, null, HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 5, ConfigBase.Translation["SmileDesign.OrthoReport.MovedTeeth"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            if (hasNotMovedLegend)
            {
                content.Cells.Add(new TableContentViewModel.Cell(8, 6, notMovedSwatch, 1, 1, null, HorizontalAlignment.Right, VerticalAlignment.Center));
                content.Cells.Add(new TableContentViewModel.Cell(9, 6, ConfigBase.Translation["SmileDesign.OrthoReport.NotMoved"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            }

            // Added unconditionally in row 7, since untouched teeth still carry the not-available
            // colour set before the loop.
            content.Cells.Add(new TableContentViewModel.Cell(8, 7, notAvailableSwatch, 1, 1, null, HorizontalAlignment.Right, VerticalAlignment.Center));
            content.Cells.Add(new TableContentViewModel.Cell(9, 7, ConfigBase.Translation["SmileDesign.OrthoReport.NotAvailable"], 3, 1, typeof(H3), HorizontalAlignment.Left, VerticalAlignment.Center));
            // The chart starts in row 1 and spans 8 columns and 8 rows, so it sits beside legend
            // rows 1–7.
            content.Cells.Add(new TableContentViewModel.Cell(0, 1, toothSelectionControlCompact, 8, 8, null, HorizontalAlignment.Center, VerticalAlignment.Top));
            // Three captioned images split the bottom rows into column blocks 0–3, 4–7 and 8–11.
            // Each caption is in row 9 and its image in row 10.
            content.Cells.Add(new TableContentViewModel.Cell(0, 9, ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"], 4, 1, null, HorizontalAlignment.Left, VerticalAlignment.Top));
            content.Cells.Add(new TableContentViewModel.Cell(0, 10, _contentGenerator.GetImageSource(ReportResourceType.OrthoInitialSituation), 4, 1, null, HorizontalAlignment.Center, VerticalAlignment.Top));
            content.Cells.Add(new TableContentViewModel.Cell(4, 9, ConfigBase.Translation["SmileDesign.OrthoReport.RestoOnlyTreatment"], 4, 1, null, HorizontalAlignment.Left, VerticalAlignment.Top));
            content.Cells.Add(new TableContentViewModel.Cell(4, 10, _contentGenerator.GetImageSource(ReportResourceType.OrthoOnlyRestorative), 4, 1, null, HorizontalAlignment.Center, VerticalAlignment.Top));
            content.Cells.Add(new TableContentViewModel.Cell(8, 9, ConfigBase.Translation["SmileDesign.OrthoReport.OrthoResto.View"], 4, 1, null, HorizontalAlignment.Left, VerticalAlignment.Top));
            content.Cells.Add(new TableContentViewModel.Cell(8, 10, _contentGenerator.GetImageSource(ReportResourceType.OrthoBothOrthoResto), 4, 1, null, HorizontalAlignment.Center, VerticalAlignment.Top));
        }

        /// <summary>
        /// Builds one landscape-style tooth page without a header. orthoReconstructionType and
        /// reconstructionType pick the two parts whose volumes are set against the segmented tooth.
        /// The reconstruction string picks the cut-view image set and also appears in the title.
        /// </summary>
        private PageViewModel GetSingleToothPageViewModel(Tooth tooth, int pageNumber, ToothPartType orthoReconstructionType, ToothPartType reconstructionType, string reconstruction)
        {
            PageViewModel pageViewModel = CreatePageViewModel(pageNumber, ReportType.OrthoDoctorReport, hasHeader: false);
            ToothPart segmentedToothPart = DataManager.GetSegmentedToothPart(tooth);
            // A missing part, or one that is not a ViewerObject, counts as volume 0. All three
            // volumes follow this rule.
            double initialVolume = ((segmentedToothPart != null && segmentedToothPart is ViewerObject) ? ((ViewerObject)segmentedToothPart).CalculateVolume(useSTLVolumeSigned: true) : 0.0);
            double orthoVolume = ((tooth[orthoReconstructionType] != null && tooth[orthoReconstructionType] is ViewerObject) ? ((ViewerObject)tooth[orthoReconstructionType]).CalculateVolume(useSTLVolumeSigned: true) : 0.0);
            double restorativeVolume = ((tooth[reconstructionType] != null && tooth[reconstructionType] is ViewerObject) ? ((ViewerObject)tooth[reconstructionType]).CalculateVolume(useSTLVolumeSigned: true) : 0.0);
            // "F0" rounds to whole numbers and formats in the current culture.
            string initialVolumeText = initialVolume.ToString("F0");
            string orthoVolumeText = orthoVolume.ToString("F0");
            string restorativeVolumeText = restorativeVolume.ToString("F0");
            // Shares are percentages of the initial volume. With initial 200, ortho 20 and
            // restorative 50, orthoShareText is "10" and restorativeShareText is "25". An initial
            // volume of zero or less gives "0" and avoids a division by zero.
            string orthoShareText = ((!(initialVolume > 0.0)) ? "0" : (orthoVolume / initialVolume * 100.0).ToString("F0"));
            string restorativeShareText = ((!(initialVolume > 0.0)) ? "0" : (restorativeVolume / initialVolume * 100.0).ToString("F0"));
            // The restorative-to-ortho volume ratio, with two decimals. With 50 and 20 the result
            // is "2.50". An ortho volume of zero or less gives "0".
            string massLossRatioText = ((!(orthoVolume > 0.0)) ? "0" : (restorativeVolume / orthoVolume).ToString("F2"));
            // The page always takes its text-block colours from the dark theme, whatever theme the
            // caller chose.
            Color background = ReportTheme.DarkTheme(DarkLogoPath).Background;
            ToothPageContentViewModel toothPageContentViewModel = new ToothPageContentViewModel();
            toothPageContentViewModel.Orientation = Orientation.Horizontal;
            // Images are looked up per tooth number in the content generator's maps, so those maps
            // must already hold this tooth's entries.
            toothPageContentViewModel.OverviewImage = _contentGenerator.GetImageSourceFromMap(ReportResourceType.OverviewImage, tooth.ToothNumber);
            toothPageContentViewModel.ToothCutViewImagesOrtho = new ObservableCollection<ToothCutViewImageSource>();
            toothPageContentViewModel.ToothCutViewImagesRestorative = new ObservableCollection<ToothCutViewImageSource>();
            // The title reads: translated "Tooth", the display number, the reconstruction string,
            // then the mass-loss header.
            toothPageContentViewModel.Title = ConfigBase.Translation["SmileDesignView.Report.Tooth"] + " " + tooth.ToothNumberForDisplay + " - " + reconstruction + ": " + ConfigBase.Translation["SmileDesign.OrthoReport.ToothMassLossInspector.Header"];
            toothPageContentViewModel.InitialToothVolume = initialVolumeText + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"];
            toothPageContentViewModel.TmlOrtho = orthoVolumeText + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + orthoShareText + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")";
            toothPageContentViewModel.TmlResto = restorativeVolumeText + ConfigBase.Translation["SmileDesignView.Report.VolumeInmm"] + " (" + restorativeShareText + ConfigBase.Translation["SmileDesignView.Report.MassOfInitialTooth"] + ")";
            // Shows the computed ratio next to the configured ideal threshold, formatted with two
            // decimals.
            toothPageContentViewModel.TmlRatio = massLossRatioText + " - (" + ConfigBase.Translation["SmileDesignView.Report.TMLRatioIdeal"] + " < " + ApplicationSettings.SmileDesignRestoOrthoIdealToothMassLossRatio.ToString("F2") + ")";
            // Copies the dark background's ARGB channels into a new brush.
            toothPageContentViewModel.TextBlockDarkBackground = new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B));
            toothPageContentViewModel.TextBlockDarkForeground = new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B));
            toothPageContentViewModel.ActivePartColor = new SolidColorBrush(Color.FromArgb(byte.MaxValue, byte.MaxValue, 233, 77));
            toothPageContentViewModel.InactivePartColor = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 110, 103, 56));
            toothPageContentViewModel.InitialPartColor = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 94, 102, 126));
            toothPageContentViewModel.AlignmentPartColor = new SolidColorBrush(Color.FromArgb(byte.MaxValue, byte.MaxValue, 241, 227));
            // Compares the plain string: only exactly "Veneer" or "Crown" add cut views. Any other
            // value leaves both image lists empty.
            if (reconstruction == "Veneer")
            {
                // The ortho set needs an ortho veneer finish-line part. Each set always holds
                // three views: buccal-lingual, mesial-distal and intrusion-extrusion.
                if (tooth.Parts.Any((ToothPart tp) => tp.PartType == ToothPartType.TOOTH_PART_TYPE_ORTHO_VENEER_TOOTH_FINISH_LINE))
                {
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.BuccalLingual"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerOrthoBuccalLingual, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.MesialDistal"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerOrthoMesialDistal, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.IntrusionExtrusion"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerOrthoIntrusionExtrusion, tooth.ToothNumber)));
                }

                // The restorative set needs a plain veneer finish-line part.
                if (tooth.Parts.Any((ToothPart tp) => tp.PartType == ToothPartType.TOOTH_PART_TYPE_VENEER_TOOTH_FINISH_LINE))
                {
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.BuccalLingual"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerRestorativeBuccalLingual, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.MesialDistal"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerRestorativeMesialDistal, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.IntrusionExtrusion"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewVeneerRestorativeIntrusionExtrusion, tooth.ToothNumber)));
                }
            }
            else if (reconstruction == "Crown")
            {
                // For crowns, the ortho set is keyed on the planned ortho crown part type, not on
                // a finish-line type.
                if (tooth.Parts.Any((ToothPart tp) => tp.PartType == ToothPartType.TOOTH_PART_TYPE_ORTHO_CROWN_PLANNED))
                {
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.BuccalLingual"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownOrthoBuccalLingual, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.MesialDistal"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownOrthoMesialDistal, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesOrtho.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.IntrusionExtrusion"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownOrthoIntrusionExtrusion, tooth.ToothNumber)));
                }

                // The restorative crown set needs a plain crown finish-line part.
                if (tooth.Parts.Any((ToothPart tp) => tp.PartType == ToothPartType.TOOTH_PART_TYPE_CROWN_TOOTH_FINISH_LINE))
                {
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.BuccalLingual"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownRestorativeBuccalLingual, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.MesialDistal"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownRestorativeMesialDistal, tooth.ToothNumber)));
                    toothPageContentViewModel.ToothCutViewImagesRestorative.Add(new ToothCutViewImageSource(ConfigBase.Translation["SmileDesignView.Report.IntrusionExtrusion"], _contentGenerator.GetImageSourceFromMap(ReportResourceType.ToothCutViewCrownRestorativeIntrusionExtrusion, tooth.ToothNumber)));
                }
            }

            // The availability flags come from the list counts, so they must be set after both
            // lists are filled.
            toothPageContentViewModel.RestorativeCutPartsAvailable = toothPageContentViewModel.ToothCutViewImagesRestorative.Count > 0;
            toothPageContentViewModel.OrthoRestoCutPartsAvailable = toothPageContentViewModel.ToothCutViewImagesOrtho.Count > 0;
            pageViewModel.Content = toothPageContentViewModel;
            return pageViewModel;
        }

        /// <summary>
        /// Checks if there are Screenshot items meant for the report.
        /// Asks the user to confirm to proceed or to go to the ScreenshotImageEditor
        /// first to save changes.
        /// </summary>
        /// <param name="jaw">Current jaw of SmileDesignModel.</param>
        /// <returns>True if proceeding is confirmed, false otherwise.</returns>
        public bool CheckAndConfirmForUpdatedScreenshotDataAddedToReports(Jaw jaw)
        {
            // Returns true at once, with no dialog, when there is no jaw, no screenshot data, or
            // no screenshot meant for the smile-design report.
            if (jaw == null || jaw.ScreenshotsData == null || 
                !jaw.ScreenshotsData.HasScreenshotsForGivenExportTarget(ScreenshotExportTargets.SmileDesignReport))
            {
                return true;
            }

			// Inform the user:
			bool result = true;
            // Button order matters: the returned index is compared against positions in this list,
            // where 0 is continue, 1 opens the editor and 2 cancels.
            List<MultiMessageBoxItemData> buttonItemList = new List<MultiMessageBoxItemData>();
			buttonItemList.Add(new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Continue"],
														   ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Continue.Description"],
														   ConfigBase.Icon["Continue.Icon"]));
			buttonItemList.Add(new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.OpenScreenshotEditor"],
														   ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.OpenScreenshotEditor.Description"],
														   ConfigBase.Icon["ScreenshotImageEditor.MenuEntry"]));
			buttonItemList.Add(new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Cancel"],
														   ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Cancel.Description"],
														   ConfigBase.Icon["Cancel.Icon"]));
			int dialogResult = MultiMessageBox.Show(ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Title"],
													ConfigBase.Translation["SmileDesign.CheckForUpdatedScreenshotData.Message"],
													buttonItemList,
													MessageBoxImage.Warning);
			// Process results: opening the editor, cancelling or closing all stop proceeding
			if (dialogResult > 0)
			{
				if (dialogResult == 1)
				{ //== OpenScreenshotEditor
                    // Queued at ContextIdle, so the editor opens only after the current dispatcher
                    // work is done. This method has already returned false by then.
                    Application.Current.Dispatcher.InvokeAsync(() =>
					{
                        IDentalCADWindow window = Application.Current.MainWindow as IDentalCADWindow;
						// Resolves the editor type by its assembly-qualified name. A null result
						// means the type could not be loaded.
						Type toolType = System.Type.GetType("DentalProcessorControls.Utility.ScreenshotImageEditor.ScreenshotImageEditor, DentalProcessorControls");
						if (toolType != null)
						{
							//Check if window is already open, result type is DentalToolWindow
							DentalToolWindow maybeOpen = (DentalToolWindow)window.IsToolWindowOpen(toolType, true, int.MaxValue);
							if (maybeOpen == null)
							{
                                // Opens a new editor only when none is already open, so no second
                                // copy appears.
                                window.ShowScreenshotImageEditor(null, null);
							}
							else
							{
                                maybeOpen.Focus();  //Assure focus
							}
						}
						else if (Debugger.IsAttached)
						{
							// A missing editor type throws only while a debugger is attached.
							// Otherwise nothing is opened and the step still stays stopped.
							throw new Exception("Dear developer: type of ScreenshotImageEditor could not be determined!");
						}
					}, DispatcherPriority.ContextIdle);
				}
                // Any positive index stops the flow. Only index 0 (continue) or a negative value
                // keeps result true.
                result = false;
			}
            return result;
		}

        /// <summary>
        /// Calculates the optimum font size to ensure watermark text appears within watermark content area.
        /// Available dimensions are taken from the selected orientation and the respective paper size.
        /// </summary>
        private void CalculateWatermarkInfo(ReportType reportType)
        {
            // Skipped while IsPlanningIDCurrent is set, so the watermark fields keep their earlier
            // values.
            if (IsPlanningIDCurrent)
            {
                return;
            }

            Orientation orientation = SelectedOrientation;

            // Determine orientation and size
            switch (reportType)
            {
                // These two report types are always laid out horizontally. Every other type
                // follows SelectedOrientation.
                case ReportType.SingleToothInspector:
                case ReportType.OrthoDoctorReport:
                    orientation = Orientation.Horizontal;
                    break;
                default:
                    // For other cases, keep the SelectedOrientation
                    break;
            }

            // OrientedSize already has width and height swapped to match the paper orientation,
            // and they are passed on in that order.
            Size orientedPaperSize = GetPaperSettings(reportType).OrientedSize;

            UpdateWatermarkScaling(orientation, orientedPaperSize.Width, orientedPaperSize.Height);
        }

        /// <summary>
        /// Updates <see cref="_watermarkFontSize"/> and <see cref="_watermarkMargins"/> so that the watermark text
        /// fits into 80% of the watermark rectangle.
        /// </summary>
        /// <param name="ContentHeight">The total height in millimeters of the report content</param>
        /// <param name="ContentWidth">The total width in millimeters of the report content.after considering orientation</param>
        /// <param name="orientation">Current orientation.</param>
        private void UpdateWatermarkScaling(Orientation orientation, double ContentWidth, double ContentHeight)
        {
            // Leaves the watermark fields unchanged when the text is empty or a content dimension
            // is zero or negative.
            string watermarkText = ConfigBase.Translation["SmileDesign.Report.DraftWatermarkText"];

            if (string.IsNullOrEmpty(watermarkText) || ContentWidth <= 0 || ContentHeight <= 0)
            {
                return;
            }

            // Starts at 320 for horizontal and 300 for vertical, then only ever shrinks.
            int calculatedFontSize = orientation == Orientation.Horizontal ? 320 : 300;

            // 20% reduction means 80% of the calculated dimensions
            double maxAvailableWidth = ContentWidth * 0.8;
            double maxAvailableHeight = ContentHeight * 0.8;

            FormattedText formattedText = CreateFormattedText(watermarkText, calculatedFontSize);

            // Shrinks in steps of 10 until the text fits the 80% box or the size reaches 100. From
            // 320 that is at most 22 steps. At size 100 the loop stops even if the text is still
            // too large.
            while ((formattedText.Width > maxAvailableWidth || formattedText.Height > maxAvailableHeight) && calculatedFontSize > 100)
            {
                calculatedFontSize -= 10;
                formattedText = CreateFormattedText(watermarkText, calculatedFontSize);
            }

            _watermarkFontSize = calculatedFontSize;

            // Centres the text across the width. If the text at size 100 is still wider than the
            // content, this margin turns negative.
            double horizontalMargin = (ContentWidth - formattedText.Width) / 2;
            // Half the spare height, capped at 300 for vertical and 150 for horizontal. With
            // content height 1000 and text height 200, half the spare is 400, so a horizontal page
            // gets 150.
            double verticalMargin = Math.Min((ContentHeight - formattedText.Height) / 2, orientation == Orientation.Vertical ? 300 : 150);

            _watermarkMargins = new Thickness(horizontalMargin, verticalMargin, horizontalMargin, verticalMargin);
        }

        /// <summary>
        /// Calculates the size of the text that is to be renderd using default values.
        /// </summary>
        /// <param name="watermarkText">The text that will be rendered</param>
        /// <param name="calculatedFontSize">The font size that will be used to render the text</param>
        /// <returns>The formatted text.</returns>
        private FormattedText CreateFormattedText(string watermarkText, int calculatedFontSize)
        {
            // Used only to measure the text. It uses Arial, the current culture, left-to-right
            // flow and one pixel per DIP, so the measured size does not depend on the screen's
            // DPI.
            return new FormattedText(
                watermarkText,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("Arial"),
                calculatedFontSize,
                Brushes.Black,
                new NumberSubstitution(),
                1);
        }
    }
}
