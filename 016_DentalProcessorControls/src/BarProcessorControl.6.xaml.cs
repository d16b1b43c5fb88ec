/*
 * Part of the bar processor control. Accept closes the bar design step: it runs a chain of checks
 * (angle limits, split denture models whose bar is not yet generated, attachment insertion axes,
 * gingiva intersections, split dentures planned in the wizard), and any of them may ask the user
 * and return false to keep the step open. Between those checks it reapplies only the bar edit
 * interfaces that are marked dirty or whose stored bar part is stale, tracked across calls in
 * dict_remember_mark_as_dirty. It then finalizes the processor, may autosave and disposes the
 * control. GenerateSplitDentureParts wraps the processor's geometry call, and the tab selection
 * handler rebuilds the selected bar's split denture model until it is no longer dirty.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using DentalHelperLib;
using DentalConfig;
using DentalData;
using DentalProcessors;
using DentalProcessors.Models.Interface.BarSplitDenture;
using DentalServices;
using System.Windows.Media.Media3D;
using Microsoft.Xaml.Behaviors.Media;
using DentalGUIHelper;
using System.Diagnostics.CodeAnalysis;
using DentalHelperLib.Extensions;
using EnumerableExtensions;
using DentalProcessors.ViewModels.Interface.BarSplitDenture;
using DentalData.Services.Interface;
using System.Windows.Media.Animation;
using DentalProcessors.ViewModels.Interface;

#nullable enable
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8605

namespace DentalProcessorControls
{
  public partial class BarProcessorControl : IProcessorControl
  {
    /// <summary>
    /// Returns true only after FinalizeAction, the optional autosave and Dispose have run; every
    /// false return leaves the control open on some tab.
    /// </summary>
    public async Task<bool> Accept()
    {
      // The hourglass covers all checks and FinalizeAction but is released before the autosave
      // below.
      using (new DentalGUIHelper.HourGlassHolder())
      {
        if (this.AreAngleLimitsValid() == false)
          return false;

        // This check runs only while the split denture tab is enabled, interaction is allowed,
        // that tab is selected and at least one design model exists.
        if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab && BarSplitDentureInteractionAllowed &&
            tabSplitDenture.IsSelected &&
            BarSplitDentureDesignModels != null && BarSplitDentureDesignModels.Count > 0)
        {
          foreach (var model in BarSplitDentureDesignModels)
          {
            // Models without an edit interface or with fewer than three spline points are skipped.
            if (model.BarEditInterface != null && model.SplineCurve != null && model.SplineCurve.PointCount > 2)
            {
              var firstBarPart = model.Teeth
                .Select(t => t.GetPartByType(ToothPartType.Bar))
                .Where(x => x != null)
                .FirstOrDefault();

              // The user is asked when the model's bar is missing, empty, or not yet a split
              // denture bar.
              if (firstBarPart == null || firstBarPart.TriangleCount == 0 || !BarProcessor.IsSplitDentureBar(firstBarPart))
              {
                List<MultiMessageBoxItemData> lstData = new List<MultiMessageBoxItemData>();
                lstData.Add(new MultiMessageBoxItemData(
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Yes.Title"],
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Yes.Description"],
                  ConfigBase.Icon["Ok.Icon"]
                ));
                lstData.Add(new MultiMessageBoxItemData(
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.No.Title"],
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.No.Description"],
                  ConfigBase.Icon["DiscardChangesAndContinue.Icon"]
                ));
                lstData.Add(new MultiMessageBoxItemData(
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Cancel.Title"],
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Cancel.Description"],
                  ConfigBase.Icon["ArrowBack.Icon"]
                ));

                // The result is the index of the chosen item: 0 is the Yes entry, 1 the No entry,
                // 2 Cancel.
                int iRes_ = MultiMessageBox.Show(
                  ConfigBase.Translation["BarControlSplitDenture.MessageBoxTitle"],
                  ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion"],
                  lstData
                );

                // Choice 1 leaves the model loop, so the remaining models are not checked; choices
                // 0 and 2 both keep the step open.
                if (iRes_ == 1)
                  break;
                return false;
              }
            }
          }
        }

        if (DentalData.Config.ApplicationSettings.BarAttachmentWithDifferentInsertionAxisDetectedMessage)
        {

          bool bAdaptFound = false;

          // Only the two attro attachment part types are tested against the insertion axis.
          var toothpartTypes = new ToothPartTypeCollection(ToothPartType.BarAttachmentPartAttro, ToothPartType.BarAttachmentPartAttroSlide);
          foreach (var barEditInterface in BarEditInterfaces)
          {
            var barInsertionAxis = barEditInterface.AxisInsertion;

            foreach (var attachmentPart in barEditInterface.Attachments)
            {
              if (toothpartTypes.Contains(attachmentPart.PartType))
              {
                Vec3 planeAxis_ = Vec3.Zero;
                Vec3 buccolingualPlaneAxis_ = Vec3.Zero;
                Vec3 planeNormal_ = Vec3.Zero;

                barEditInterface.GetAttachmentAxes(attachmentPart, ref planeAxis_, ref buccolingualPlaneAxis_, ref planeNormal_);

                // A dot product below 0.9999 counts as a different axis; for unit vectors this is
                // a deviation of roughly 0.8 degrees or more.
                if (planeNormal_.Dot(barInsertionAxis) < 0.9999)
                {
                  bAdaptFound = true;
                  break;
                }
              }
            }
            // The first mismatch found ends the search over all interfaces.
            if (bAdaptFound)
              break;
          }

          // In AutoRun mode the mismatch is ignored without asking.
          if (bAdaptFound && !Config.ApplicationSettings.AutoRun)
          {
            // Choice 0 sends the user to the attachments tab; choice 1 continues with the
            // insertion as it is.
            var iRes = MultiMessageBox.Show("BarAttachmentWithDifferentInsertionAxisDetectedManualCorrectQuestion", new string[] { "CorrectManually", "IgnoreInsertion" });
            if (iRes == 0)
            {
              tabAttachments.IsSelected = true;
              return false;
            }
          }
        }

        if (DentalData.Config.ApplicationSettings.BarAttachmentAutoCheckGingivaAdaptation)
        {
          bool bAdaptFound = false;

          // The break below leaves only the attachment loop, so the remaining interfaces are still
          // tested even after a hit.
          foreach (var ei in BarEditInterfaces)
          {
            var toothpartTypes = new ToothPartTypeCollection(ToothPartType.BarAttachmentPartAttro, ToothPartType.BarAttachmentPartGingivaAdapt);
            foreach (var attachmentPart in ei.Attachments)
            {
              if (toothpartTypes.Contains(attachmentPart.PartType))
              {
                // A true result from this call counts as a gingiva intersection found.
                if (ei.AdaptAttachmentToGingiva(attachmentPart, double.NaN, true))
                {
                  bAdaptFound = true;
                  break;
                }
              }
            }
          }

          if (bAdaptFound && !Config.ApplicationSettings.AutoRun)
          {
            // Choice 0 adapts every interface's attachments automatically, 1 opens the attachments
            // tab, and 2 ignores the intersection.
            int iRes = MultiMessageBox.Show("BarAttachmentWithGingivaIntersectionDetectedManualCorrectQuestion",
              new string[] { "CorrectAutomatically", "CorrectGingivaManually", "IgnoreGingivaIntersection" });
            if (iRes == 1)
            {
              tabAttachments.IsSelected = true;
              return false;
            }
            else
            if (iRes == 0)
            {
              foreach (var ei in BarEditInterfaces)
              {
                ei.AdaptAttachmentsToGingiva(double.NaN);
              }
            }
          }
        }

        // An interface that was once marked dirty stays dirty across calls and goes straight to
        // the apply list; an interface seen for the first time starts as not dirty.
        List<BarEditInterface> lstToApply = new List<BarEditInterface>();
        foreach (var ei in BarEditInterfaces)
        {
          if (!dict_remember_mark_as_dirty.TryGetValue(ei, out bool db))
          {
            dict_remember_mark_as_dirty[ei] = false;
          }
          else if (dict_remember_mark_as_dirty[ei])
          {
            lstToApply.Add(ei);
            continue;
          }

          // A single split denture bar that matches a design model's teeth is left alone, so its
          // generated geometry is not cleared and reapplied.
          if (DentalData.Config.ApplicationSettings.BarSplitDentureForceTeethToInputWaxup &&
              DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab &&
              !_BarSplitDentureDesignModels.IsNullOrEmpty())
          {
            var barParts = ei.Teeth
              .SelectMany(t => t.GetPartsOfTypes(ToothPartType.Bar))
              .Where(x => x != null)
              .Distinct()
              .ToList();

            var firstBar = barParts.FirstOrDefault();
            if (barParts.Count == 1 &&
              firstBar != null && firstBar.TriangleCount > 0 &&
              BarProcessor.IsSplitDentureBar(firstBar) &&
              _BarSplitDentureDesignModels.Any(m => ToothList.AreEqual(m.Teeth, firstBar.Teeth, true)))
            {
              continue;
            }
          }

          // A tooth's bar is stale if it does not have exactly one bar part, that part covers
          // other teeth, the interface changed at or after the part, or the part has no triangles;
          // stale teeth lose their result and mark the interface dirty.
          foreach (var t in ei.Teeth)
          {
            var tpl = t.GetAllPartsByType(ToothPartType.Bar);
            if (tpl == null || tpl.Count != 1 ||
              !ToothList.AreEqual(tpl[0].Teeth, ei.Teeth) || ei.LastChangedTimeInMs >= tpl[0].LastChangedTimeInMs ||
              tpl[0].TriangleCount == 0)
            {
              dict_remember_mark_as_dirty[ei] = true;
              ClearResult(t);
            }
          }

          if (dict_remember_mark_as_dirty[ei])
            lstToApply.Add(ei);
        }
        // When every interface is dirty, all results are cleared and Apply gets null; otherwise
        // only the dirty subset is applied. A failed Apply keeps the step open.
        if (lstToApply.Count > 0)
        {
          if (lstToApply.Count == BarEditInterfaces.Count)
          {
            // Reset all bar edit projects if everything need to reapply
            ClearResults();

            if (!Apply(null))
              return false;
          }
          else if (!Apply(lstToApply))
          {
            return false;
          }
        }

        // Checks whether split dentures planned in the wizard still lack a design.
        if (Config.ApplicationSettings.BarDesignShowSplitDentureTab && Config.ApplicationSettings.WaxupBottomAllowOnBarDesign &&
            tabSplitDenture.Visibility == Visibility.Visible)
        {
          // Check if all planned split denture designs has been designed
          IEnumerable<Tooth> barSplitDentureIsPlannedInWizardForTeeths = 
            BarSplitDentureIsPlannedInWizardForTeeth.Where(t =>
            {
                // A planned tooth counts as open when it has no bar part or its bar is not a split
                // denture bar.
                var bi = t[ToothPartType.Bar];
                return bi == null || !BarProcessor.IsSplitDentureBar(bi);
            });

          // The lambda ignores t and passes the whole filtered set, so this is true when that set
          // is non-empty and the service says a design is possible.
          if (barSplitDentureIsPlannedInWizardForTeeths.Any(t => this.BarSplitDentureDesignService.DesignCouldBePossible(barSplitDentureIsPlannedInWizardForTeeths)))
          {
            var itemData = new List<MultiMessageBoxItemData>();
            itemData.Add(new MultiMessageBoxItemData(
              ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Yes.Title"],
              ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.Yes.Description"],
              ConfigBase.Icon["ArrowBack.Icon"]
            ));
            itemData.Add(new MultiMessageBoxItemData(
              ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.NoWizardPlan.Title"],
              ConfigBase.Translation["BarControlSplitDentureApplyOnAcceptQuestion.NoWizardPlan.Description"],
              ConfigBase.Icon["IgnoreAndContinue.Icon"]
            ));

            int iRes_ = MultiMessageBox.Show(
              ConfigBase.Translation["BarControlSplitDenturePlannedInWizard.Title"],
              ConfigBase.Translation.StringFormat("BarControlSplitDenturePlannedInWizard", 
                ToothList.ToothNumbersForDisplay(barSplitDentureIsPlannedInWizardForTeeths, true)
              ),
              itemData
            );

            // Only choice 1 continues; any other answer selects the split denture tab and keeps
            // the step open.
            if (iRes_ != 1)
            {
              if (!tabSplitDenture.IsSelected)
                tabSplitDenture.IsSelected = true;
              return false;
            }
          }
        }

        m_processor.FinalizeAction();
      }

      // The autosave runs only inside the wizard, after the hourglass is released.
      if (Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
        await AutoSaveSceneToProjectDirForProcessorAsync(true, true, null);

      // Dispose runs before true is returned, so the control is not used after a successful
      // Accept.
      Dispose();
      return true;
    }

    /// <summary>
    /// Delegates to BarProcessor with the model's spline curve and the helper's watchdog, turning a
    /// requested cancellation into UserBreakException instead of returning parts.
    /// </summary>
    private List<DentalData.ToothPart> GenerateSplitDentureParts(List<DentalData.Tooth> Teeth,
      DentalBaseDotNet.Vec3 axisInsertion, ToothPart waxupSurface, BarEditInterface bpi,
      BarSplitDentureGeometryMode barDesignMode,
      IBarSplitDentureDesignModel m,
      double minThicknessLower, double minThicknessUpper, double gapSize, 
      double gapSmoothRadius,
      double sideAngle,
      double boundaryRadius, 
      double boundaryRadiusEccentricity,
      double boundaryHorizontalShift,
      double minThicknessLowerBoundary)
    {
      // sideAngle is in degrees and is converted to radians, with NaN treated as 0; for example 90
      // becomes π/2 ≈ 1.5708.
      List<DentalData.ToothPart> LastGeneratedParts =
        BarProcessor.GenerateSplitDentureParts(Teeth, axisInsertion, waxupSurface, bpi, barDesignMode, m.SplineCurve,
          minThicknessLower, minThicknessUpper, gapSize, gapSmoothRadius, double.IsNaN(sideAngle) ? 0 : (sideAngle / 180 * Math.PI),
          boundaryRadius, boundaryRadiusEccentricity, boundaryHorizontalShift,
          minThicknessLowerBoundary, 
          this.AsyncAwaitHelper.WatchDog);

      // Parts produced after a cancel request are discarded by throwing.
      if (this.AsyncAwaitHelper.WatchDog.CancellationPending)
        throw new DentalBaseDotNet.UserBreakException();

      return LastGeneratedParts;
    }

    /// <summary>
    /// This async void handler swallows all exceptions, so a failure while rebuilding the model
    /// does not reach the dispatcher.
    /// </summary>
    private async void tcBarDesign_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      using (new DentalGUIHelper.HourGlassHolder())
      {
        try
        {
          var bpiSelected = this.SelectedBarPartBarEditInterface;

          if (bpiSelected != null)
          {
            // Up to 30 rounds are tried; each round can rebuild the model and then waits for it to
            // stop being dirty.
            for (int iFix = 0; iFix < 30; iFix++)
            {
              IBarSplitDentureDesignModel? m = bpiSelected.BarSplitDentureDesignModel;

              foreach (var barPart in bpiSelected.Teeth.SelectMany(x => x.GetPartsOfTypes(ToothPartType.Bar)).Distinct())
              {
                // A new model is needed when none exists, its teeth differ from the bar part's,
                // the bar changed since the last edit, or its extension triangulation iteration
                // has reached the required count.
                bool bCreateNew = false;
                if (m == null)
                  bCreateNew = true;
                else if (!ToothList.AreEqual(m.Teeth, barPart.Teeth))
                  bCreateNew = true;
                else if (bpiSelected.LastChangedTimeBar != bpiSelected.LastChangedTime ||
                  m.BarExtensionTriangulationIteration >= BarProcessorConfig.RequiredBarExtensionTriangulationIteration)
                  bCreateNew = true;

                if (bCreateNew)
                {
                  // The newly created model replaces m for the following bar parts, and Task.Yield
                  // lets the UI process pending work.
                  m = CreateBarSplitDentureDesignModel(bpiSelected, barPart, false);
                  await Task.Yield();
                }
              }

              // While the model is still dirty, the nested scroll viewer of the selected tab is
              // reset to its first level and the loop tries again.
              if (m != null && m.IsDirty)
              {
                // Make a push to model to get a new m
                await Task.Yield();
                ScrollViewerWithFix.NestedScrollViewer.GoToFirstLevel(tcBarDesign.SelectedContent as System.Windows.DependencyObject, ScrollViewerWithFix.NestedScrollViewer.Property.IgnoreChild);
                await Task.Yield();
                continue;
              }
              // The loop ends as soon as the model is clean or absent.
              break;
            }
          }
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
