/*
 * Partial of the report step's view model covering smile-video upload and aligner ordering. It
 * checks whether the loaded jaw is ready, opens the upload tool window in the main window, and
 * sends an aligner order through an async helper that disables main-window controls while the
 * order task runs. It also filters jaw screenshots by an export flag, refreshes the preview when
 * generated video data arrives, and builds a themed distance-to-antagonists control for report
 * screenshots. Several methods read the shared model's Jaw and MainWindow.
 */
using GalaSoft;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls;
using DentalProcessorControls.SmileDesign;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views;
using DentalServices.Application;
using welnodor.Maintenance;
using Newtonsoft.Json;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

public partial class ReportPageViewModel : WizardStepBase
{
  private bool IsRestorativesAvailable()
  {
    // True when at least one part type on the jaw appears in the measurements part-type
    // collection; Any stops at the first match, and a jaw with no part types gives false.
    return this._model.Jaw.AllPartTypes.Any(new Func<ToothPartType, bool>(((List<ToothPartType>)this._measurementsPartTypeCollection).Contains));
  }

  private List<ScreenshotItemInformation> GetSmileCreatorScreenshotsForExport()
  {
    // Keeps a screenshot only when bit 8 is set in its export targets, so a value of 9 passes (9 &
    // 8 = 8) while 4 is dropped; the result is a new list.
    return ((IEnumerable<ScreenshotItemInformation>)this._model.Jaw.ScreenshotsData.Screenshots).Where<ScreenshotItemInformation>(info => (8 & (int)info.ExportTargets) == 8).ToList<ScreenshotItemInformation>();
  }

  public void StartSmileVidWizard()
  {
    // Returns silently when upload is switched off in settings or the model, its main window or
    // its jaw is missing, so nothing is logged or shown in those cases.
    if (!DentalData.Config.ApplicationSettings.SmileVideoUploadEnabled || (object)this._model?.MainWindow == null || (object)this._model?.Jaw == null)
      return;
    if (!this.IsReadyForSmileVid())
    {
      SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["SmileDesign.SmileVid.NotReadyForSmileVid.Message"], DentalConfig.ConfigBase.Translation["SmileDesign.SmileVid.NotReadyForSmileVid.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
    }
    else
    {
      // Usage is logged only after the readiness check passes, so refused attempts are not
      // counted.
      SolverenAppInfo.StatisticsLogUsage("SmileCreator.ReportPageViewModel.StartSmileVidWizard");
      ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.StartSmileVidWizard");
      // The window is captured in a local, so the lambda reads its disable-controls setting each
      // time it is invoked rather than when the view is built.
      DentalCADWindow mainWindow = this._model.MainWindow;
      this._model.MainWindow.OpenToolWindow(new DentalToolWindowParameters((UserControl) new SmileVidUploadView(this._model.Jaw, this._model.Scene, () => mainWindow?.AsyncAwaitHelperInMainWindowDisableTheseControlsWhileRunning, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs"), DentalConfig.ConfigBase.Translation["SmileDesign.SmileVid.SmileVidWindowTitle"]));
    }
  }

  private bool IsReadyForSmileVid()
  {
    if (this._model == null)
      return false;
    bool firstAvailable;
    bool secondAvailable;
    List<int> areaMappings;
    List<int> usedIndicesInAreaMapping;
    SmileDesignUtils.CheckSegmentationAvailable(this._model.Jaw, out firstAvailable, out secondAvailable, out areaMappings, out usedIndicesInAreaMapping);
    // Both segmentation flags must be true for the jaw to count as segmented.
    bool segmentationAvailable = firstAvailable & secondAvailable;
    // Ready needs at least one part that both has a smile-line distance and is a movable front
    // tooth, plus complete segmentation.
    return this._model.Jaw.AllParts.Any<ToothPart>(part => HasSmileLineDistance(part) && IsMovableFrontTooth(part)) && segmentationAvailable;
  }

  private async Task PlaceAlignerOrder()
  {
    // A missing jaw or window is signalled by throwing rather than returning, so callers must
    // handle the exception.
    if (this._model?.Jaw == null)
      throw new NullReferenceException("jaw is null");
    if (this._model.MainWindow == null)
      throw new NullReferenceException("MainWindow is null");
    // With an outdated planning ID the user must confirm; any answer other than OK ends the method
    // before an order is created.
    if (!this.IsPlanningIDCurrent && SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["OrthoCreateOrder.PlanningIdNotCurrentWarning"], DentalConfig.ConfigBase.Translation["OrthoCreateOrder.Title"], MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
      return;
    // The hourglass and the helper are disposed in reverse order once the order task completes or
    // throws.
    using (new HourGlassHolder())
    {
      using (AsyncAwaitHelper asyncAwaitHelper = new AsyncAwaitHelper())
      {
        asyncAwaitHelper.DisableTheseControlsWhileRunning = this._model.MainWindow.AsyncAwaitHelperInMainWindowDisableTheseControlsWhileRunning;
        Task<bool> task = OrthoCreateOrderHelper.CreateOrder(this._model.Jaw, "SmileCreator.Report.CreateAlignerOrderButton");
        // When the order helper returns no task, nothing is awaited and the helper is disposed
        // straight away.
        if (task != null)
          await asyncAwaitHelper.AddExternalTaskAndAwait<bool>(task, true);
      }
    }
  }

  /// <summary>
  /// Enabled needs the ortho report included and ortho mode on, plus either a current planning ID
  /// or the always-clickable setting; an outdated ID with that setting on still enables the button.
  /// </summary>
  public bool IsPlaceAlignerOrderEnabled => (this.IsPlanningIDCurrent || DentalData.Config.ApplicationSettings.OrthoCreateOrderButtonAlwaysClickable) && this.IncludeOrthoReport && DentalData.Config.ApplicationSettings.SolverenOrthoMode;

  /// <summary>
  /// Uses the same condition as the enabled state, so the button is hidden whenever it would be
  /// disabled.
  /// </summary>
  public bool IsPlaceAlignerOrderVisible => (this.IsPlanningIDCurrent || DentalData.Config.ApplicationSettings.OrthoCreateOrderButtonAlwaysClickable) && this.IncludeOrthoReport && DentalData.Config.ApplicationSettings.SolverenOrthoMode;

  /// <summary>
  /// The handler is async void, so exceptions are caught here: a user break is ignored, and
  /// anything else is logged and reported without being rethrown.
  /// </summary>
  private async void OnSmileVideoGeneratedVideoDataAdded(object sender, EventArgs e)
  {
    try
    {
      await this.UpdateSelectedPreviewOrButtonStateAsync(false);
    }
    catch (UserBreakException)
    {
    }
    catch (Exception ex)
    {
      ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.OnSmileVideoGeneratedVideoDataAdded.Error(Exception=" + ex.Message + ")");
      ErrorReporting.HandleException(new Exception("SmileCreator.ReportPageViewModel.UpdatePreviewException", ex), false, "", false);
    }
  }

  private DistanceToAntagonists GetDistanceToAntagonistsControl(
    IDistanceToAntagonistVisualizationMode visualizationMode)
  {
    // The control is built for the current jaw, and its antagonist distance is computed before the
    // mode, theme colours and hidden elements are applied.
    DistanceToAntagonists control = new DistanceToAntagonists(this._model.Jaw);
    (new DentalToolWindowParameters((UserControl) control, "").Control as DistanceToAntagonists).CreateDistanceToAntagonist(false);
    control.Mode = visualizationMode;
    // Background and text colour both follow the selected theme: the light theme when Light is
    // selected, the dark theme for any other value.
    control.Background = new SolidColorBrush(this.SelectedTheme == Theme.Light ? ReportTheme.LightTheme(this.LightLogoPath).Background : ReportTheme.DarkTheme(this.DarkLogoPath).Background);
    control.falseColors.ChangeTextBrushColor(this.SelectedTheme == Theme.Light ? ReportTheme.LightTheme(this.LightLogoPath).Foreground : ReportTheme.DarkTheme(this.DarkLogoPath).Foreground);
    // Elements not wanted in a report screenshot are hidden before the control is returned.
    control.HideElementsForReportScreenshot();
    return control;
  }
}
