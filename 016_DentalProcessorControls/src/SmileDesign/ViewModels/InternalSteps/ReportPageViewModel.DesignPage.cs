/*
 * Assembles report content for the smile-design report page view model: one method builds the
 * design/ortho comparison page, and the other totals tooth and reduction-part volumes across the
 * jaw. The page builder takes resources from the shared content generator and chooses labels and
 * images from two flags, whether ortho tooth copies exist and whether restoratives are available.
 * The volume routine adds each volume into the caller's structure rather than replacing it.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib.Ortho;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using GalaSoft.MvvmLight;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Tooth = DentalData.Tooth;
// used in the whole class

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        #region Private Methods

        private PageViewModel GetDesignPageViewModel(ref int pageNumber, ReportType reportType)
        {
            // pageNumber is pre-incremented through the ref, so the caller's counter advances and
            // this page gets the next number; for example, a counter of 3 yields page 4 and leaves
            // the caller at 4.
            PageViewModel page = CreatePageViewModel(++pageNumber, reportType);

            var orthoToothModelCopies = OrthoVirtualSetupProcessorControl.AreCreateOrthoRestorativePlanToothModelCopiesRequired(
                    jaw: _model.Jaw,
                    teeth: _model.Jaw.Teeth,
                    addOccToServer: false,
                    addOrtho: false);

            // A null result and an empty sequence both count as no ortho setup.
            bool orthoSetupAvailable = orthoToothModelCopies != null && orthoToothModelCopies.Count() > 0;

            // This flag picks the plan-versus-only header labels and alone decides whether the
            // measurements table is shown.
            bool restorationAvailable = IsRestorativesAvailable();

            // When an ortho setup exists, every ortho-suffixed property reuses the plain resource
            // (MeasurementsTable, Outline, OutlineWithRetracted); only without one are the
            // separate ortho resources requested.
            page.Content = new DesignOrthoViewModel
            {
                HeaderText = ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.Header"],
                InitialHeaderText = restorationAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.InitialPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.InitialOnly.View"],
                AlignmentHeaderText = restorationAvailable ? ConfigBase.Translation["SmileDesign.Report.OutlineWithMeasurement.AlignmentPlan"] : ConfigBase.Translation["SmileDesign.OrthoReport.OrthoOnly.View"],
                MeasurementsTable = _contentGenerator.GetResource(ReportResourceType.MeasurementsTable) as string[,],
                MeasurementsTableOrtho = orthoSetupAvailable ? _contentGenerator.GetResource(ReportResourceType.MeasurementsTable) as string[,] : _contentGenerator.GetResource(ReportResourceType.MeasurementsTableOrtho) as string[,],
                Outline = _contentGenerator.GetImageSource(ReportResourceType.Outline),
                OutlineOrtho = orthoSetupAvailable ? _contentGenerator.GetImageSource(ReportResourceType.Outline) : _contentGenerator.GetImageSource(ReportResourceType.OutlineOrtho),
                OutlineWithRetracted = _contentGenerator.GetImageSource(ReportResourceType.OutlineWithRetracted),
                OutlineWithRetractedOrtho = orthoSetupAvailable ? _contentGenerator.GetImageSource(ReportResourceType.OutlineWithRetracted) : _contentGenerator.GetImageSource(ReportResourceType.OutlineWithRetractedOrtho),
                Orientation = Orientation.Horizontal,
                ShowMeasurementsTable = restorationAvailable
            };

            return page;
        }

        /// <summary>
        /// Volumes are added with +=, so trInfo must start from zeroed totals, or the earlier
        /// values are carried into the result.
        /// </summary>
        private void GetToothReductionInformation(ref ToothReductionInformation trInfo)
        {
            var parts = _model.Jaw.AllPartsOfType(ToothPartType.ReductionSurface).ToList();
            // The flags look at every part type on the jaw, not only the reduction surfaces looped
            // over below; either veneer cutback type makes HasVeneers true, and either crown type
            // does the same for HasCrowns.
            trInfo.HasVeneers = _model.Jaw.AllPartTypes.Any(pt => new ToothPartTypeCollection(ToothPartType.VeneerOrthoCutback, ToothPartType.VeneerRestorativeCutback).Contains(pt));
            trInfo.HasCrowns = _model.Jaw.AllPartTypes.Any(pt => new ToothPartTypeCollection(ToothPartType.CrownOrthoCutback, ToothPartType.CrownReduction).Contains(pt));
            // Parts that are null, span several teeth, or have a null single tooth add nothing to
            // any total.
            foreach (ToothPart part in parts)
            {
                // check for a single tooth cutback
                if (part != null && part.Teeth.Count == 1 && part.Teeth[0] != null)
                {
                    Tooth tooth = part.Teeth[0];
                    // The initial volume comes from the tooth's segmented part, while the cutback
                    // volumes come from parts indexed on the tooth itself.
                    var segmentedPart = DataManager.GetSegmentedToothPart(tooth);
                    trInfo.TotalInitialToothVolume += segmentedPart != null ? segmentedPart.CalculateVolume(true) : 0;
                    // Each missing cutback part adds 0, so a tooth with only a crown reduction
                    // raises TotalInitialToothVolume and TotalTmlRestoCrowns alone.
                    trInfo.TotalTmlOrthoVeneers += tooth[ToothPartType.VeneerOrthoCutback] != null ? tooth[ToothPartType.VeneerOrthoCutback].CalculateVolume(true) : 0;
                    trInfo.TotalTmlRestoVeneers += tooth[ToothPartType.VeneerRestorativeCutback] != null ? tooth[ToothPartType.VeneerRestorativeCutback].CalculateVolume(true) : 0;
                    trInfo.TotalTmlOrthoCrowns += tooth[ToothPartType.CrownOrthoCutback] != null ? tooth[ToothPartType.CrownOrthoCutback].CalculateVolume(true) : 0;
                    trInfo.TotalTmlRestoCrowns += tooth[ToothPartType.CrownReduction] != null ? tooth[ToothPartType.CrownReduction].CalculateVolume(true) : 0;
                }
            }
        }

        #endregion
    }
}
