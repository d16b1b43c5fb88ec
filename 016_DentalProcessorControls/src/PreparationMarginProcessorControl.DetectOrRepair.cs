/*
 * Drives the margin cut and repair steps of the preparation margin control and the wrap-up of a
 * repair session. CheckPrepAndConsistency returns a three-way result: null when the processor has
 * no repair edit object, false when the user aborts, and true otherwise. Along the way it may
 * auto-save the repaired scan and switches the repair editor back to spline mode. detectOrRepair
 * picks one operation from the checked toggle button, in this order: cut along the drawn line, cut
 * along the detected margin, or generate a repaired part. The heavy work runs through
 * AsyncAwaitHelper, and the method reports whether a non-empty part resulted.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;

using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels;
using DentalServices;


using welnodor;
using welnodor.Maintenance;






using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Threading;

using WPFToothSelectionControlv2;


#nullable disable
namespace DentalProcessorControls;

public partial class PreparationMarginProcessorControl : IProcessorControl
{
    private async Task<bool?> CheckPrepAndConsistency()
    {
        // Without a repair edit object there is nothing to finish. The NotUsed statistic is logged
        // only when the repair feature is enabled.
        if (m_Processor == null || m_Processor.m_RepairEditObject == null)
        {
            if (PreparationMarginRepairEnabled)
                SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.NotUsed");
            return null;
        }

        if (DentalData.Config.ApplicationSettings.PreparationMarginRepairAutoSaveToToothScanFile)
        {
            ToothPart repairedPart = null;
            // The repaired part is held through a weak reference. If that reference is null or its
            // target is gone, repairedPart stays null and the save is skipped.
            m_Processor.GenerateToothPartLastResultRepairedToothScanRef?.TryGetTarget(out repairedPart);
            // The part is saved only when all of these hold: it carries the ROI marker written by
            // this processor (a missing value counts as 0), it has triangles, and it belongs to
            // the current tooth.
            if (repairedPart != null
                && repairedPart.GetMeshData_Int("ROIByPreparationMarginProcessor").GetValueOrDefault(0) > 0
                && repairedPart.TriangleCount > 0
                && CurrentTooth.IsPart(repairedPart))
            {
                try
                {
                    // The two settings decide whether to save when no original scan file exists
                    // and whether to always write into the project directory. PartBeforeRepair and
                    // the already-repaired flag let the writer relate the new file to the earlier
                    // scan.
                    string fileName = await DentalProjectFileWriter.SaveRepairedSingleToothScan(
                        GetJaw(),
                        CurrentTooth,
                        PartBeforeRepair,
                        repairedPart,
                        _PartWasAlreadyRepairedScanOnPrepare,
                        DentalData.Config.ApplicationSettings.PreparationMarginRepairAutoSaveToToothScanFileEvenIfOriginalScanDoesNotExist,
                        DentalData.Config.ApplicationSettings.PreparationMarginRepairAutoSaveToToothScanFileAlwaysIntoProjectDir,
                        AsyncAwaitHelper,
                        "PreparationMarginRepairAutoSaveToToothScanFile");

                    // An empty file name is only logged. The user gets no message and the method
                    // still goes on to return true.
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        ErrorReporting.AddSessionEvent($"PreparationMarginRepairAutoSaveToToothScanFileFailedBecauseSaveRepairedSingleToothScanGeneratedNoFilename(ToothNumber={CurrentTooth})");
                    }
                    else
                    {
                        // The returned path must exist on disk. If it does not, the throw is
                        // caught by the MeshFileWriteException handler below, which asks the user
                        // whether to continue.
                        if (!File.Exists(fileName))
                            throw new DentalProjectFileWriter.MeshFileWriteException("SaveRepairedSingleToothScanReturnedNonExistingFileName", fileName);

                        // This flag is set only after the file has been confirmed on disk.
                        m_Processor.RepairedMeshWasSaved = true;
                        ErrorReporting.AddSessionEvent($"PreparationMarginRepairAutoSaveToToothScanFileFinished(ToothNumber={CurrentTooth}, FileName=\"{fileName}\")");
                        SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.SaveScan");
                        SolverenNotification.Show(
                            ConfigBase.Translation.StringFormat("PreparationMarginRepairAutoSaveToToothScanFileWritten", new object[] { CurrentTooth, fileName }),
                            ConfigBase.Translation["PreparationMarginRepairAutoSaveToToothScanFileWritten.Title"],
                            MessageBoxImage.Information,
                            true);
                    }
                }
                catch (UserBreakException)
                {
                    // A user cancel during saving aborts the whole check.
                    return false;
                }
                catch (DentalProjectFileWriter.FileAlreadyExistsAndShallNotBeOverwrittenException ex)
                {
                    // When an existing file must not be overwritten, the failure is only logged
                    // and processing continues as if saving had been skipped.
                    ErrorReporting.AddSessionEvent($"PreparationMarginRepairAutoSaveToToothScanFileFailedDueToOldFile(ToothNumber={CurrentTooth}, FileNameOld=\"{ex.FileName}\", Message=\"{ex.Message}\")");
                }
                catch (DentalProjectFileWriter.MeshFileWriteException ex)
                {
                    ErrorReporting.AddSessionEvent($"PreparationMarginRepairAutoSaveToToothScanFileFailedDueToMeshFileWriteException(ToothNumber={CurrentTooth}, FileNameOld=\"{ex.FileName}\", Message=\"{ex.Message}\")");
                    // OK continues without the saved file; Cancel makes the method return false.
                    if (SolverenMessageBox.Show(
                            ConfigBase.Translation["CouldNotWriteFiles"] + ex.FileName,
                            ConfigBase.Translation["PreparationMarginRepairAutoSaveToToothScanFileOverwriteExistingFilesAskUser.Title"],
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        return false;
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("PreparationMarginRepairAutoSaveToToothScanFileCrash", ex), false, $"ToothNumber={CurrentTooth}");
                    // The "???" stands where the file name goes, because an unexpected exception
                    // carries no file name.
                    if (SolverenMessageBox.Show(
                            ConfigBase.Translation["CouldNotWriteFiles"] + "???",
                            ConfigBase.Translation["PreparationMarginRepairAutoSaveToToothScanFileOverwriteExistingFilesAskUser.Title"],
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        return false;
                }
            }
        }

        // The processor and editor are checked again here, after the awaited save, instead of
        // relying on the check made at entry.
        if (m_Processor != null && m_Processor.m_RepairEditObject != null && m_Processor.m_RepairEditObject.isInMeshEditMode())
        {
            m_Processor.m_RepairEditObject.setToSplineEditMode(GetPreparationMarginAxisAndUpdateIfNecessary());
            SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.ModeSpline");
            // This runs after the switch to spline mode, so the accept state is evaluated for the
            // new mode. After that, the edit mesh is cleared and the repair event handlers are
            // detached.
            UpdateAcceptEnabled();
            m_Processor.m_RepairEditObject.setEditMesh((ToothPart)null);
            deattachRepairEventHandlers();
            SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.UsedMeshEdit");
        }
        else
        {
            SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.UsedSpline");
        }
        return true;
    }

    /// <summary>
    /// The first checked button whose own preconditions hold decides the operation. If none
    /// applies, or an error is shown, the method returns false.
    /// </summary>
    private async Task<bool> detectOrRepair()
    {
        try
        {
            Tooth t = CurrentTooth;
            if (t == null)
                return false;

            // The cross-tooth consistency check runs only when the setting is above 1 and the
            // processor is not a WaxupBottomMarginProcessor. It uses the detected margin and falls
            // back to the drawn line when there is none.
            if (DentalData.Config.ApplicationSettings.PreparationMarginHeuristicToothNumberCheck > 1 && !(m_Processor is WaxupBottomMarginProcessor))
            {
                ViewerObject margin = PreparationMargin;
                if (margin == null)
                    margin = DrawInterfaceFreeClosed;
                if (!await CheckPreparationIsConsistentWithOtherTeethAsync(AsyncAwaitHelper, t, margin))
                    return false;
            }

            // Emergence profile detection cuts the mesh without writing features into the scan
            // data.
            bool writeFeaturesToScanData = !IsEmergenceProfileDetection;

            // A closed cut line needs at least three points, so two or fewer drawn points skip
            // this branch even when correct-draw is checked.
            if (btnCorrectDraw.IsChecked.GetValueOrDefault(false) && DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.RenderPoints.Count > 2)
            {
                ToothPart tp = null;
                // The cut runs as a plain action through the helper, and the captured tp carries
                // the result back.
                await ((AsyncAwaitHelperBase)AsyncAwaitHelper).callFuncAsync(() => { tp = CutAlongDrawLine(t, writeFeaturesToScanData); });
                // The processor type is recorded on the part only if it is not already marked.
                if (tp != null && !tp.GetProcessorsUsed(m_Processor.GetType()))
                    tp.SetProcessorsUsed(m_Processor.GetType());
                return tp != null && tp.TriangleCount > 0;
            }

            if (btnDetect.IsChecked.GetValueOrDefault(false) && PreparationMargin != null)
            {
                ToothPart tp = null;
                await ((AsyncAwaitHelperBase)AsyncAwaitHelper).callFuncAsync(() => { tp = CutAlongPreparationMargin(t, writeFeaturesToScanData); });
                if (tp != null && !tp.GetProcessorsUsed(m_Processor.GetType()))
                    tp.SetProcessorsUsed(m_Processor.GetType());

                // The parameter is updated only after a non-empty cut and only while it is
                // currently nonzero. The codes are: 0 means unknown, 2 means detector used, 1
                // means detector used with correct-draw checked, and -1 means detector not used.
                // Code 1 is possible because correct-draw can be checked while the drawn line has
                // two or fewer points, which sends control to this branch.
                if (tp != null && tp.TriangleCount > 0 && t.GetConstructionParam(ConstructionParam.PreparationMarginSubgingivaDetectorUsed, false) != 0d)
                {
                    if (!PreparationMargin.SubgingivaDetectorUsed.HasValue)
                    {
                        t.SetConstructionParam(ConstructionParam.PreparationMarginSubgingivaDetectorUsed, 0d);
                    }
                    else if (PreparationMargin.SubgingivaDetectorUsed.Value)
                    {
                        t.SetConstructionParam(
                            ConstructionParam.PreparationMarginSubgingivaDetectorUsed,
                            btnCorrectDraw != null && btnCorrectDraw.IsChecked.GetValueOrDefault(false) ? 1d : 2d);
                    }
                    else
                    {
                        t.SetConstructionParam(ConstructionParam.PreparationMarginSubgingivaDetectorUsed, -1d);
                    }
                }
                return tp != null && tp.TriangleCount > 0;
            }

            // Repair runs only once the repair editor reports it is ready.
            if (btnRepair.IsChecked.GetValueOrDefault(false) && m_Processor != null && m_Processor.m_RepairEditObject != null && m_Processor.m_RepairEditObject.isReady())
            {
                if (Part == null)
                    return false;
                // First a regular marker is tried. If it is still missing or empty, a temporary
                // marker is built from the pre-repair part.
                if (MarkerPart == null)
                    CreateMarkerIfNeeded(false);
                if (MarkerPart == null || MarkerPart.TriangleCount == 0)
                    MarkerPart = m_Processor.CreateTemporaryMarker(PartBeforeRepair);

                // The attempt is logged before generation and the outcome after it, so failed
                // attempts can be counted.
                SolverenAppInfo.StatisticsLogUsage("MarginDefinitionRepair.GenerateRepairedAttempt");
                ToothPart repaired = await AsyncAwaitHelper.callFuncAsync(() => GenerateRepairedToothPart(t, writeFeaturesToScanData));
                bool success = repaired != null && repaired.TriangleCount > 0;
                SolverenAppInfo.StatisticsLogUsage(success ? "MarginDefinitionRepair.GenerateRepairedSuccess" : "MarginDefinitionRepair.GenerateRepairedFailed");
                return success;
            }

            return false;
        }
        catch (UserBreakException)
        {
            // A user cancel is rethrown so the caller sees it instead of the generic error box.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is reported and shown to the user, and the method then falls
            // through to return false.
            ErrorReporting.HandleException(ex);
            SolverenMessageBox.Show(
                ConfigBase.Translation["PreparationMarginProcessor.CutOperationFailed"],
                ConfigBase.Translation[Title],
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        return false;
    }
}
