/*
 * Prepares the data behind a smile design or ortho report. It builds header and footer data per
 * page, saves the report options to a user settings file, and maps each report type to its
 * nullable selection flag. UpdateImages is the long path. It filters the realistic preview images,
 * copies them into the jaw and moves their camera, description and overview entries onto the
 * copies. It then processes and uploads each copy's screenshot, hides the scene for a short wait,
 * and, for ortho reports with an ortho model, tags each copy with a layout key and display number.
 * All of this reads and changes the shared _model.
 */
using DentalData;
using DentalData.Config;
using DentalData.Midas;
using DentalConfig;
using DentalConfig.Extensions;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.VisualSetups;
using DentalProcessorControls.SmileDesign.Views.Report;
using DentalProcessors;
using DentalServices;
using DentalServices.Orthodontics;
using MaterialDesignThemes.Wpf;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Imaging.Effects;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Diagnostics;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

public partial class ReportPageViewModel : WizardStepBase
{
    /// <summary>
    /// Builds the header and footer data for one report page. Both ortho report types force
    /// horizontal orientation over the user's choice. An unlisted report type keeps the selected
    /// orientation and gets an empty name and empty logo paths. The steps call it for an overview page also as hideHeaderFooter
    /// or needsFullExaggerationIntro; hasHeader names a page without header, which the page view model has no switch for.
    /// </summary>
    private PageViewModel CreatePageViewModel(int pageNumber, ReportType reportType, bool isOverviewPage = false, bool hideHeaderFooter = false,
        bool needsFullExaggerationIntro = false, bool hasHeader = true)
    {
        Orientation orientation = SelectedOrientation;
        string reportTypeName = string.Empty;
        string lightLogoPath = string.Empty;
        string darkLogoPath = string.Empty;

        // Logo paths come from the same two properties for every listed type, so only the selected
        // theme decides which of them reaches the page theme; the type changes only the name and,
        // for ortho, the orientation.
        switch (reportType)
        {
            case ReportType.SmileCreatorReport:
                reportTypeName = ConfigBase.Translation["NewSmileDesignReport"];
                lightLogoPath = LightLogoPath;
                darkLogoPath = DarkLogoPath;
                break;
            case ReportType.OrthoPatientReport:
                reportTypeName = ConfigBase.Translation["SmileDesign.Report.OrthoPatientReport"];
                orientation = Orientation.Horizontal;
                lightLogoPath = LightLogoPath;
                darkLogoPath = DarkLogoPath;
                break;
            case ReportType.OrthoDoctorReport:
                reportTypeName = ConfigBase.Translation["SmileDesign.Report.OrthoDoctorReport"];
                orientation = Orientation.Horizontal;
                lightLogoPath = LightLogoPath;
                darkLogoPath = DarkLogoPath;
                break;
        }

        // The SolverenOrtho id is shown only on ortho reports, with its "solverenOrtho:" prefix removed, so
        // "solverenOrtho:123" becomes "123". The planning id label falls back to the
        // aligned-restorations text for any id that is not a smile-design id, including null. In
        // that case PlanningIdExists is false unless it is an ortho id. Pages are drafts whenever
        // the planning id is not current.
        var pageViewModel = new PageViewModel
        {
            DentistName = _model.Jaw.PracticeName,
            Theme = SelectedTheme == Theme.Light ? ReportTheme.LightTheme(lightLogoPath) : ReportTheme.DarkTheme(darkLogoPath),
            LogoHeight = LogoHeight,
            CreationDate = DateTime.Now,
            Margin = (Thickness)SelectedPaperMargin,
            PageNumber = pageNumber,
            PatientName = _model.Jaw.PatientNameForDisplay,
            PatientId = _model.Jaw.PatientId.ToString(),
            SolverenOrthoId = _model.Jaw.PatientIdForSolverenOrthoBackend?.Replace("solverenOrtho:", ""),
            SolverenOrthoIdExists = !_model.Jaw.PatientIdForSolverenOrthoBackend.IsNullOrEmpty() && reportType is not ReportType.SmileCreatorReport,
            ProjectId = _model.Jaw.ProjectName,
            Size = GetPaperSettings(reportType).OrientedSize,
            Orientation = orientation,
            QRCode = QrCode?.ToBitmapSource(),
            ReportTypeName = reportTypeName,
            IsOverviewPage = isOverviewPage || hideHeaderFooter || needsFullExaggerationIntro,
            PlanningIdExists = _model.Jaw.PlanningId is PlanningIdSmileDesign or PlanningIdOrtho,
            PlanningIdName = _model.Jaw.PlanningId is PlanningIdSmileDesign ? ConfigBase.Translation["SmileDesign.Report.Footer.PlanningId.InitialRestorations"] : ConfigBase.Translation["SmileDesign.Report.Footer.PlanningId.AlignedRestorations"],
            PlanningId = _model.Jaw.PlanningId != null ? _model.Jaw.PlanningId.ToString() : "",
            IsDraftMode = !IsPlanningIDCurrent,
            WatermarkText = DentalConfig.ConfigBase.Translation["SmileDesign.Report.DraftWatermarkText"],
            WatermarkTextColor = SelectedTheme == Theme.Light ? ApplicationSettings.SmileDesignReportDraftTextLightThemeColor : ApplicationSettings.SmileDesignReportDraftTextDarkThemeColor,
            WatermarkFontSize = _watermarkFontSize,
            WatermarkMargins = _watermarkMargins
        };

        return pageViewModel;
    }

    /// <summary>
    /// Writes the current report options through a settings context opened on _configFileName. The
    /// early return while IsLoading stops values being applied during loading from being written
    /// back.
    /// </summary>
    public void SaveSettings()
    {
        if (IsLoading)
        {
            return;
        }

        var sduContext = new SmileDesignUserSettingsContext(_configFileName);

        // Only the keys of the active report family are set. Ortho reports set both patient and
        // doctor lists and flags; otherwise the smile creator list and flag are set.
        if (!IncludeOrthoReport)
        {
            // The names of the checked items are passed as one list with ';' as the separator, so
            // checked items A and C are stored as the names A and C.
            sduContext.Set("SelectedContentItems", ContentListSmileCreatorReport.Where(element => element.IsChecked).Select(element => element.Name).ToList(), ';');
            sduContext.Set("IsSmileCreatorReportSelected", IsSmileCreatorReportSelected);
        }
        else
        {
            sduContext.Set("SelectedContentOrthoPatientItems", ContentListOrthoPatientReport.Where(element => element.IsChecked).Select(element => element.Name).ToList(), ';');
            sduContext.Set("SelectedContentOrthoDoctorItems", ContentListOrthoDoctorReport.Where(element => element.IsChecked).Select(element => element.Name).ToList(), ';');
            sduContext.Set("IsOrthoPatientReportSelected", IsOrthoPatientReportSelected);
            sduContext.Set("IsOrthoDoctorReportSelected", IsOrthoDoctorReportSelected);
        }

        // Orientation and theme are stored as their enum integer values, while margin and paper
        // size are stored as positions in their lists.
        sduContext.Set("SelectedOrientation", (int)SelectedOrientation);
        // The position is found by matching Name, e.g. margins Narrow, Normal, Wide with Normal
        // selected stores 1. First throws InvalidOperationException if no entry has the selected
        // name, so the selected margin and size must come from these lists.
        sduContext.Set("SelectedPaperMarginIndex", PaperMargins.Select((x, i) => (x, i)).First(item => item.x.Name == SelectedPaperMargin.Name).i);
        sduContext.Set("SelectedPaperSizeIndex", PaperSizes.Select((x, i) => (x, i)).First(item => item.x.Name == SelectedPaperSize.Name).i);
        sduContext.Set("SelectedThemeIndex", (int)SelectedTheme);
        sduContext.Set("LightLogoPath", LightLogoPath);
        sduContext.Set("DarkLogoPath", DarkLogoPath);
        sduContext.Set("LogoHeight", LogoHeight);
        sduContext.Set("HideImagesOnOverview", ShowImagesOnOverview);
        sduContext.Set("ShowOcclusalColorMapPatientReport", ShowOcclusalColorMapPatientReport);
        sduContext.Set("ShowOcclusalColorMapDoctorReport", ShowOcclusalColorMapDoctorReport);
        sduContext.Set("ShowTMLStatisticsPatientVeneers", ShowTMLStatisticsPatientVeneers);
        sduContext.Set("ShowTMLStatisticsPatientCrowns", ShowTMLStatisticsPatientCrowns);
        // The doctor statistics flags use the keys without a Doctor part, next to the separate
        // patient keys.
        sduContext.Set("ShowTMLStatisticsVeneers", ShowTMLStatisticsDoctorVeneers);
        sduContext.Set("ShowTMLStatisticsCrowns", ShowTMLStatisticsDoctorCrowns);

        // Nothing reaches the file until Save runs, after every key above has been set.
        sduContext.Save();
    }

    /// <summary>
    /// Sets the selection flag that belongs to the given type. A null isChecked is stored as is,
    /// and an unlisted type changes nothing.
    /// </summary>
    internal void UpdateReportTypeSelection(ReportType reportType, bool? isChecked)
    {
        switch (reportType)
        {
            case ReportType.OrthoDoctorReport:
                IsOrthoDoctorReportSelected = isChecked;
                break;
            case ReportType.OrthoPatientReport:
                IsOrthoPatientReportSelected = isChecked;
                break;
            case ReportType.SmileCreatorReport:
                IsSmileCreatorReportSelected = isChecked;
                break;
        }
    }

    /// <summary>
    /// Reads back the flag that UpdateReportTypeSelection sets. An unlisted type reads as false,
    /// never null.
    /// </summary>
    internal bool? IsReportWithTypeSelected(ReportType reportType) => reportType switch
    {
        ReportType.OrthoDoctorReport => IsOrthoDoctorReportSelected,
        ReportType.OrthoPatientReport => IsOrthoPatientReportSelected,
        ReportType.SmileCreatorReport => IsSmileCreatorReportSelected,
        _ => false
    };

    /// <summary>
    /// Both paths are set through their properties, so anything bound to them sees the default
    /// paths.
    /// </summary>
    internal void ResetLogoPaths()
    {
        LightLogoPath = _lightLogoDefaultPath;
        DarkLogoPath = _darkLogoDefaultPath;
    }

    /// <summary>
    /// True when no realistic preview image has the given mesh data key equal to 1; e.g. no image
    /// with SmileDesign.IsLowerJaw set to 1 makes it true for that key.
    /// </summary>
    private bool IsRealisticPreviewImageMissing(string key)
    {
        return _model.RealisticPreviewImages.FirstOrDefault(part => part.GetMeshData_Int(key) == 1) == null;
    }

    // Preparing
    async Task<List<Image2DPart>> UpdateImages(ServiceRequestReason serviceRequestReason, bool updateSceneImage,
        CancellationTokenSource cts)
    {
        // Every early exit returns null after putting a user message into serviceRequestReason. On
        // success it returns the report copies that were added to the jaw.
        var currentRealisticPreviewImages = _model.RealisticPreviewImages;
        var hasBlue = currentRealisticPreviewImages.Any(part => part.GetMeshData_Int("SmileDesign.IsHideLowerJaw") == 1);


        var hasGumBoth = currentRealisticPreviewImages.Any(part => part.GetMeshData_Int("SmileDesign.IsGum") == 3);
        ToothPart rootGreenPart = null;
        if (hasGumBoth)
        {
            //Get Root Part (green). only root green. This may from only root or from more roots.
            rootGreenPart = _model.Jaw.ToothParts.FirstOrDefault(part =>
                A2BPartTypeHelper.IsRootType(part.PartType) &&
                part.GetMeshData_Int("SmileDesign.IsGum") == 1);
        }

        // Keeps the parts that FilterOutUnSelectedParts accepts and drops root-type parts that
        // hang under a parent image, so parent and standalone images stay.
        var filteredRealisticPreviewImagesScreenshotNo = (from part in currentRealisticPreviewImages
            where FilterOutUnSelectedParts(part)
            where !(part.ParentImage != null && part.PartType == ToothPartType.Root)
            select part).ToList();
        var previewImageLowerJaw = _model.RealisticPreviewImages.FirstOrDefault(part =>
            part.GetMeshData_Int("SmileDesign.IsLowerJaw") == 1);
        // These checks run before any copy is made or any model mapping changes, so a horizontal
        // ortho report without the required lower jaw image leaves the model as it was.
        if (IncludeOrthoReport && SelectedOrientation == Orientation.Horizontal && previewImageLowerJaw == null)
        {
            serviceRequestReason.Message =
                ConfigBase.Translation["SmileDesign.Report.HorizontalWarning.NoUpperJaw"];
            return null;
        }

        var previewImageLowerJawOrientationRIGHT = _model.RealisticPreviewImages.FirstOrDefault(part =>
            part.GetMeshData_Int("SmileDesign.IsLowerJawOrientationRIGHT") == 1);

        // The second horizontal requirement is the image flagged IsLowerJawOrientationRIGHT; the
        // checks run in order, so the first missing requirement is the one reported.
        if (IncludeOrthoReport && SelectedOrientation == Orientation.Horizontal &&
            previewImageLowerJawOrientationRIGHT is null)
        {
            serviceRequestReason.Message =
                ConfigBase.Translation["SmileDesign.Report.HorizontalWarning.NoLowerRightJaw"];
            return null;
        }

        // With no images left after filtering, there is nothing to put in the report.
        if (!filteredRealisticPreviewImagesScreenshotNo.Any())
        {
            serviceRequestReason.Message = ConfigBase.Translation["SmileDesign.Report.ExportingErrorEmpty"];
            return null;
        }

        //hide all direst image parents.
        foreach (var screenshotItemInformation in filteredRealisticPreviewImagesScreenshotNo
                     .SelectMany(parts => parts.GetDescendants<Image2DPart>())
                     .Select(parts => parts.ScreenshotItemInformation)
                     .Where(screenshotItemInformation => screenshotItemInformation != null))
        {
            // Clears ImageNumber on the screenshot information of every Image2DPart descendant
            // returned by GetDescendants, skipping those without screenshot information.
            screenshotItemInformation.ImageNumber = "";
        }

        // The mappings are gathered here, keyed by the copies, so they can be written into the
        // model after the copies are in the jaw.
        var newList = new List<Image2DPart>();
        var cameraAssignments = new Dictionary<Image2DPart, CameraAssignment>();
        var descriptionAssignments = new Dictionary<Image2DPart, string>();
        var onOverview = new Dictionary<Image2DPart, bool>();

        foreach (var part in filteredRealisticPreviewImagesScreenshotNo)
        {
            // Each kept part is copied, detached from its parent image and added to the list. The
            // cast requires the copy to be an Image2DPart.
            var copy = part.CopyForSmileDesignReport() as Image2DPart;
            copy.ParentImage = null;
            newList.Add(copy);

            if (_model.OnOverview.TryGetValue(part, out var value1))
            {
                onOverview.Add(copy!, value1);
            }

            // The back color is taken from the application settings for the selected theme, so the
            // copies match the report background.
            if (SelectedTheme == Theme.Dark)
            {
                copy.BackColor = DentalData.Config.ApplicationSettings.SmileDesignReportBackColorDark;
            }
            else
            {
                copy.BackColor = DentalData.Config.ApplicationSettings.SmileDesignReportBackColorLight;
            }

            if (_model.CameraAssignments.TryGetValue(part, out var value2))
            {
                cameraAssignments.Add(copy!, value2);
            }

            if (_model.DescriptionAssignments.TryGetValue(part, out var description))
            {
                descriptionAssignments.Add(copy!, description);
            }
        }

        // Parents are back to the list in the end.
        _model.Jaw.AddParts(newList);

        // Restore Camera Assignments on the real list
        foreach (var ca in cameraAssignments)
        {
            // The indexer adds or replaces the entry for each copy instead of throwing on a
            // repeated key as Add would; the entries of the originals stay in place.
            _model.CameraAssignments[ca.Key] = ca.Value;
        }

        foreach (var c in descriptionAssignments)
        {
            _model.DescriptionAssignments[c.Key] = c.Value;
        }

        foreach (var c in onOverview)
        {
            _model.OnOverview[c.Key] = c.Value;
        }

        // The smile curves are added to the jaw alongside the copies.
        _model.Jaw.AddParts(_model.SmileCurves);
        // Only when asked does the Scene_Image user parameter get the path that GetLowerJawPath
        // returns.
        if (updateSceneImage)
        {
            _model.Jaw.UserParameters["Scene_Image"] = serviceRequestReason.GetLowerJawPath();
        }

        // new bool() is false. msg turns true on the first failed or unsuccessful image, and the
        // loop stops there, leaving later copies unprocessed.
        var msg = new bool();
        foreach (var imagePart in newList.Cast<Image2DPart>())
        {
            //set images on top left and hide on original model. Put them on an under scene. Make the clipping rectangle on the same place.
            descriptionAssignments.TryGetValue(imagePart, out string Description);
            // Copies without a description or overview entry get the defaults null and false.
            onOverview.TryGetValue(imagePart, out bool onOverview1);

            // Process images ImageNumber
            var criticalMode = new CriticalModeLock(true);

            (bool failed, bool success) = await ProcessImageNumberForImagePartAndUploadScreenshot(imagePart, Description, onOverview1, _model.CurrentScanBackColor);
            // A failed result marks msg and leaves the loop at once, so the clipping reset and
            // Dispose below are not reached for that copy.
            if (failed)
            {
                msg = true;
                break;
            }

            // Show all elements from clipping plane
            _model.Jaw.SetMeshData_String("ClippedElements", "");
            // The lock is released only after ClippedElements is reset, so that reset still
            // happens while it is held.
            criticalMode.Dispose();
            // An unsuccessful result also ends the loop, but only after the clipped elements have
            // been shown again.
            if (!success)
            {
                msg = true;
                break;
            }
        }


        //Hide the scene_part if there is any
        var scene = _model.Jaw.Parts.GetScene();
        // The scene part, if there is one, is hidden during the wait below.
        if (scene != null)
        {
            scene.Visible = false;
        }

        // Prepare
        serviceRequestReason.Message = $"{ConfigBase.Translation["SmileDesign.Report.PreparingReport"]}.";

        // The message update is posted to the UI thread and not awaited, so the text may change
        // while this method continues.
        DispatcherHelper.RunAsync(serviceRequestReason.UpdateTextBlock);

        // Wait 1.5 seconds
        await Task.Delay(1500);
        // The scene is looked up again after the 1.5 second delay and shown again only if it is
        // still there.
        if (_model.Jaw.Parts.GetScene() is not null)
        {
            _model.Jaw.Parts.GetScene().Visible = true;
        }

        // A processing failure is reported only after the scene is visible again, with the server
        // URL message in place of the preparing text.
        if (msg)
        {
            serviceRequestReason.Message = ConfigBase.Translation["SmileDesign.Report.CouldntFindServerUrl"];
            return null;
        }

        // Ortho reports make every copy visible.
        if (IncludeOrthoReport)
        {
            // Set visiblity true
            foreach (var newPart in newList)
            {
                newPart.Visible = true;
            }

            // need to do it here becouse the image number ( will be the same as the real preview image number. )
            if (_model.Jaw.UserParameters.Get<bool>(OrthoService.ORTHO_MODEL_EXISTS, false))
            {
                // clear old screenshots
                foreach (var newPart in newList)
                {
                    // When an ortho model exists, every copy loses its old screenshot and
                    // OrthoReportCreation tag, so the loop below tags from a clean state.
                    if (newPart is Image2DPart && newPart.ScreenshotItemInformation != null)
                    {
                        newPart.ScreenshotItemInformation.Screenshot = null;
                    }

                    newPart.RemoveMeshData("OrthoReportCreation");
                }

                // hasOrthoLowerJaw needs any jaw part with OrthoService.IsLowerJaw 1.
                // hasLowerJawGumBoth needs one part that also has IsGum 3 and ShowGum 1. These two
                // values pick between the branches below.
                var hasOrthoLowerJaw =
                    _model.Jaw.Parts.Any(part => part.GetMeshData_Int("OrthoService.IsLowerJaw") == 1);
                var hasLowerJawGumBoth = _model.Jaw.Parts.Any(part =>
                    part.GetMeshData_Int("OrthoService.IsLowerJaw") == 1
                    && part.GetMeshData_Int("OrthoService.IsGum") == 3
                    && part.GetMeshData_Int("OrthoService.ShowGum") == 1);

                var orthoServiceImageName = new OrthoServiceImageName(hasOrthoLowerJaw, hasLowerJawGumBoth);

                var orderedSet = new Dictionary<int, Image2DPart>();
                foreach (var newPart in newList)
                {
                    // Relies on ScreenshotItemInformation being present and on the number set
                    // during processing. The ending is cleared and 1 subtracted, so "5" gives
                    // index 4. int.Parse throws FormatException if what is left is not an integer.
                    var index = int.Parse(ImageCategory.ClearFromEnding(newPart.ScreenshotItemInformation.ImageNumber))
                                - 1; // CC COULD HAVE ENDING NUMBERS

                    // The first copy with a given index keeps it; later copies with the same index
                    // are only written to the trace and stay untagged.
                    if (!orderedSet.ContainsKey(index))
                    {
                        orderedSet.Add(index, (Image2DPart)newPart);
                    }
                    else
                    {
                        //index shouldn't be the same. CC COULD HAVE ENDING NUMBERS
                        Trace.WriteLine(
                            $"SmileDesign: Report Generation Image is dublicated. {newPart.GetMeshData_String("OrthoReportCreation")} {newPart.Name} {newPart.PartType}");
                    }
                }

                // Each index chooses a tag and display number. When its condition fails, the copy
                // keeps its current ImageNumber and has no tag. For example, index 4 with
                // hasLowerJawGumBoth gets "1" and 2x1_MASKED_1_RIGHT; without it and with Gingiva
                // false it gets "2" and 3x2_2_3.
                foreach (var item in orderedSet)
                {
                    if (item.Key == 0 || item.Key == 1) // 1x1 or 2x2
                    {
                        item.Value.ScreenshotItemInformation.ImageNumber = "";
                        item.Value.SetMeshData_String("OrthoReportCreation", "PatientEn1x1OR2x2");
                    }
                    else if (item.Key == 2) // on 3x1
                    {
                        item.Value.ScreenshotItemInformation.ImageNumber = "";
                        item.Value.SetMeshData_String("OrthoReportCreation", "Doctor");
                    }
                    else if (item.Key == 3) // on 3x2
                    {
                        // This condition is the exact negation of the one used for indices 4 and
                        // 6, so indices 3, 5 and 7 take the case where the part does not intersect
                        // the lower jaw and both gingiva flags are set.
                        if (!item.Value.IntersectsWithLowerJaw && item.Value.IncludeGingiva && item.Value.Gingiva) // 1
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x1_1_inner");
                        }
                    }
                    else if (item.Key == 4) // on 3x4 or 2x1
                    {
                        if (hasLowerJawGumBoth) // ortho 2x1 
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "1";
                            item.Value.SetMeshData_String("OrthoReportCreation", "2x1_MASKED_1_RIGHT");
                        }
                        else if (item.Value.IntersectsWithLowerJaw || item.Value.Gingiva ||
                                 !item.Value.IncludeGingiva) // 2 outer left
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "2";
                            item.Value.SetMeshData_String("OrthoReportCreation", "3x2_2_3");
                        }
                    }
                    else if (item.Key == 5) // on 3x4
                    {
                        if (!item.Value.IntersectsWithLowerJaw && item.Value.IncludeGingiva && item.Value.Gingiva) // 2
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "2";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x1_2_outer_right");
                        }
                    }
                    else if (item.Key == 6) // 3x4
                    {
                        if (item.Value.IntersectsWithLowerJaw || item.Value.Gingiva ||
                            !item.Value.IncludeGingiva) // 3 // outher
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "3";
                            item.Value.SetMeshData_String("OrthoReportCreation", "3x4_3_4");
                        }
                    }
                    else if (item.Key == 7) // on 3x4
                    {
                        if (!item.Value.IntersectsWithLowerJaw && item.Value.IncludeGingiva && item.Value.Gingiva) // 4
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "4";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x1_4");
                        }
                    }
                    else if (item.Key == 8) // on 3x4
                    {
                        // Index 8 is always tagged: the masked variant with both gums shown,
                        // otherwise number "5" with 3x4_5_8.
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "1";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_1");
                        }
                        else
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "5";
                            item.Value.SetMeshData_String("OrthoReportCreation", "3x4_5_8");
                        }
                    }
                    else if (item.Key == 9)
                    {
                        // Indices 9, 10 and 12 to 15 are tagged only when hasLowerJawGumBoth is
                        // true, while index 11 gets number "4" in both cases.
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "2";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_2");
                        }
                    }
                    else if (item.Key == 10)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "3";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_3");
                        }
                    }
                    else if (item.Key == 11)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "4";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_4");
                        }
                        else
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "4";
                            item.Value.SetMeshData_String("OrthoReportCreation", "3x4_4");
                        }
                    }
                    else if (item.Key == 12)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "5";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_5");
                        }
                    }
                    else if (item.Key == 13)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "6";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_6");
                        }
                    }
                    else if (item.Key == 14)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = "7";
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_7");
                        }
                    }
                    else if (item.Key == 15)
                    {
                        if (hasLowerJawGumBoth)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = ""; // CB
                            item.Value.SetMeshData_String("OrthoReportCreation", "4x4_MASKED_CB");
                        }
                    }
                    else if (item.Key == 16) // ortho
                    {
                        // Index 16 depends on hasOrthoLowerJaw instead. Indices above 16, and -1
                        // from an ImageNumber of "0", get no tag.
                        if (hasOrthoLowerJaw)
                        {
                            item.Value.ScreenshotItemInformation.ImageNumber = ""; // CB
                            item.Value.SetMeshData_String("OrthoReportCreation", "ORTHOSERVICEMODELEXISTS_17_24");
                        }
                    }
                }
            }
        }

        // The copies come back in the order of the filtered list, not in the order of their
        // indices.
        return newList;
    }

    /// <summary>
    /// Being async void, this handler cannot be awaited by its caller. Both change handlers run the
    /// same debounced update.
    /// </summary>
    private async void OnTMLColorMapButtonOCEx_MouseChanged()
    {
        await RunDebouncedUpdateAsync();
    }

    /// <summary>
    /// Returns the Task, so unlike the handler above, the caller can await the debounced update.
    /// </summary>
    private async Task OnShowSmileDesignImagesPreviewChanged()
    {
        await RunDebouncedUpdateAsync();
    }

    /// <summary>
    /// True only for an Image2DPart of type TML_Ex_OC_UPPER that has no parent image, so images
    /// nested under a parent are not matched.
    /// </summary>
    internal static bool FilterOutTML(ToothPart part)
    {
        return part is Image2DPart imagePart
               && part.PartType == ToothPartType.TML_Ex_OC_UPPER
               && imagePart.ParentImage == null;
    }

    /// <summary>
    /// True when the part's SmileDesign.RealisticPreviewImage mesh data equals 1; any other value
    /// gives false.
    /// </summary>
    internal static bool FilterOutSmileDesignRealisticPreviewImage(ToothPart part)
    {
        return part.GetMeshData_Int("SmileDesign.RealisticPreviewImage") == 1;
    }
}
