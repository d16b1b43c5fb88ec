/*
 * Handles the results of margin detection and starts cloud crown generation from it. When
 * detection finishes, each tooth that has a dental model gets its preparation margin, taken first
 * from the model data and otherwise from the scene's margin list. The margin is named after the
 * tooth and scene. If the margin is closed, the code sends a finish signal and runs the margin's
 * export actions together under a wait cursor. A second handler passes on the selected style and
 * starts crown generation for the possible teeth, logging whether it started, partly started,
 * failed or was cancelled. A third method prepares the cloud connection for those same teeth. All
 * three read the shared dtj and CrownGenerationTeethPossible state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalServices;
using static DentalServices.CrownGeneration;
using welnodor.Maintenance;

namespace DentalProcessorControls;

using Global = global::DentalProcessorControls;

public partial class PreparationMarginProcessorControl
{
    #region Detection Completed
    
    /// <summary>
    /// Acts only for a PreparationMarginDetectionProcessor. Teeth are handled one at a time, and
    /// each tooth's exports are awaited before the next tooth starts.
    /// </summary>
    private async Task ScenarioPreparationMarginProcessorDetectionCompleted(IProcessor processor)
    {
        // A null dtj gives an empty list, so the loop is skipped and the later unguarded uses of
        // dtj are never reached.
        List<Tooth> teeth = this.dtj?.DataModel.JawConfiguration.ToothList ?? [];
		
        if (teeth.Count > 0 && processor is PreparationMarginDetectionProcessor)
        {
            foreach (var aTooth in teeth)
            {
                // A tooth without a dental model gives no margin. Otherwise the model's margin
                // points are tried first, then the scene's PreparationMargins entry for that
                // tooth.
                var pmargin = this.dtj.CurrentScene.GetDentalModelOrNull(aTooth) == null
                    ? null
                    : (this.FindPrepMarginToExport(
                           this.dtj.CurrentScene.GetDentalModelData(aTooth)?.PreparationMargin.GetAllPoints()) ??
                       this.FindPrepMarginToExport(this.dtj.CurrentScene.PreparationMargins, aTooth));
                // Missing margins and margins with no points are skipped, which guarantees First()
                // and Last() below have elements.
                if (pmargin is {VectorPoints.Count: > 0} && pmargin.VectorPoints is var vector)
                {
                    // The name joins the tooth number and scene identifier as
                    // "PreparationMargin.<tooth>.<scene>".
                    pmargin.Name =
                        $"PreparationMargin.{ToothList.ToothNumbersForFileNames([aTooth], false)}.{this.dtj.CurrentScene.SceneIdentifier.ToString()}";

                    // If margin is partial goes out of surface, there is no need for milling
                    if (vector.Last() == vector.First())
                    {
                        // A margin counts as closed when its first and last points are equal.
                        await this.RunWithWaitCursor(async () => 
                        {
                            try
                            {
                                // The occlusal finish signal is sent before the export actions are
                                // collected.
                                await this.dtj.SendFinishSignal(aTooth, DentalModelBase.JawPart.Occlusal, false);

                                var allToDo = this.GetExportPrepMarginActions(teeth, aTooth);
                                // IsFromDetection stays true only when there are no export actions
                                // to run.
                                pmargin.IsFromDetection = allToDo.Any() is false; // can reset to true if export future actions reset to false
                                    
                                // The export tasks run concurrently. A failure is shown by the
                                // catch below, and the loop then goes on to the next tooth.
                                await Task.WhenAll(allToDo);
                            }
                            catch (Exception ex)
                            {
                                this.ShowAndHandleException(ex);
                            }
                        });
                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns void, so callers cannot await it; failures of the start call are handled inside the
    /// method.
    /// </summary>
    private async void ScenarioCrownGenerationStartCrownGenerationForTeethRequiringCrownGeneration(IProcessor processor)
    {
        //
        // No need to check for cancel button is allowed to run.
        // - The margin processor does not have a cancel button.
        // - The crown generation processor would run triggered because the commit button is running (and then the
        //   workflow likely requires this crown generation).
        // - Or the crown generation is triggered by itself by the CrownGenerationPreparationMarginTriggerCrownGenerationCommand (new in 6.0).
        // - Or the crown generation is triggered by the CrownGenerationPreparationMarginCopyingService (new in v2)
        //

        var teeth = this.CrownGenerationTeethPossible;
        // Runs only with possible teeth, a loaded dtj and a cloud backend crown control.
        if (teeth is {Count: > 0} && this.dtj is not null && this.CrownGenerationProcessorControl is CloudBackendCrownGenerationProcessorControl useProc)
        {
            if (this.SelectedStyleItem != null)
            {
                // Without a selected style, the crown control keeps its own style.
                useProc.SelectedStyleItem = this.SelectedStyleItem;
            }
            
            ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeeth(Teeth={ToothList.ToothNumbersForFileNames(teeth)})");
            SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationAllowTriggerFromMargin.RunForTeeth");            
            // The count is appended to the key, so three teeth log
            // "CloudBackendCrownGenerationAllowTriggerFromMargin.RunForTeeth.Count3".
            SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationAllowTriggerFromMargin.RunForTeeth.Count" + teeth.Count);
            
            //
            // This should start a new job. Can't re-use the running job from the detection.
            //
            DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationAllowed = true;

            // FindExistingJobResults is requested only when the application setting enables it.
            var flags = StartCrownGenerationFlags.None;
            if (DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults)
            {
                flags = StartCrownGenerationFlags.FindExistingJobResults;
            }
            
            try
            {
                var allRuns = await useProc.StartCrownGeneration(this.CrownGenerationTeethPossible, flags, "CloudBackendCrownGenerationTriggerFromMarginDetection", false, false, this.GetDentalCADWindow(), this.AsyncAwaitHelper);
                
                // A null or empty run list means nothing was started.
                if (allRuns == null || allRuns.Count == 0)
                {
                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeethFailed(Teeth={ToothList.ToothNumbersForFileNames(teeth)})");
                }
                else
                {
                    // The distinct teeth across all runs are compared with the requested ones. For
                    // example, 3 requested and 2 started logs both sets; equal counts log only the
                    // requested teeth.
                    var allTeeth = allRuns.SelectMany(x => x.Teeth).Distinct().ToList();
                    if (allTeeth.Count == teeth.Count)
                    {
                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeethStarted(Teeth={ToothList.ToothNumbersForFileNames(teeth)})");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeethStarted(RequestedTeeth={ToothList.ToothNumbersForFileNames(teeth)}, StartedForTeeth={ToothList.ToothNumbersForFileNames(allTeeth)})");
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation is only recorded as a session event, not reported as an error.
                if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                {
                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeethFailedWithException(Teeth={ToothList.ToothNumbersForFileNames(teeth)})");
                    // Any other exception is wrapped with a fixed message and reported.
                    ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationAllowTriggerFromMarginDetectionStartFailed", ex));
                }
                else
                {
                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationTriggerFromMarginDetectionForTeethFailedWithCancel(Teeth={ToothList.ToothNumbersForFileNames(teeth)})");
                }
            }
        }
    }
    #endregion
    
    #region Detection is Allowed
    
    /// <summary>
    /// Uses the same three conditions as the crown trigger. The result of PrepareCloudConnection,
    /// with null treated as false, is discarded.
    /// </summary>
    private async void IsPreparationMarginDetectionAllowedAndInformUser(bool staysInModuleIfForbidden)
    {
        if (this.CrownGenerationTeethPossible is {Count: > 0} && this.dtj is not null && this.CrownGenerationProcessorControl is CloudBackendCrownGenerationProcessorControl useProc)
        {
            _ = await useProc.PrepareCloudConnection("PreparationMarginCloudCheck", this.CrownGenerationTeethPossible, true, false, this.GetDentalCADWindow(), this.AsyncAwaitHelper) ?? false;
        }
    }
    
    #endregion
}
