/*
 * Turns a tooth part the user clicked into the candidate attachment: its mesh is copied
 * (optionally only the component nearest the click), an insertion axis is derived, the topology is
 * checked and optionally repaired on the async helper, and confidential parts are checked against
 * their library signature before the candidate is either offered through the combo box or loaded
 * directly. The candidate lives in m_AttachmentLoadFromFileButtonLast, which is also compared
 * after awaits to detect a newer call. The other methods run processor work through
 * AsyncAwaitHelper with temporarily changed ProcessorAsyncSettings. They adapt merged surgical
 * guides to stacked guides, test whether freeform gingiva simulation is possible for temporary
 * crowns, and adapt gingiva to thimble crowns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessorControls.Utility;
using welnodor.Maintenance;
using static DentalConfig.ConfigBase;
using static DentalProcessors.FreeformProcessor;
using ApplicationSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
    {
        /// <param name="allowToRepairOrOtherAsyncCode">When <c>true</c>, the code may show a message box asking for TopologyRepair.</param>
        private async Task<ToothPart> DoAttachmentLoadFromFileButtonLast_CheckAttachmentIntegrityOrShowRepairQuestionAsync(ObjectPartInfo objPart, bool allowToRepairOrOtherAsyncCode = false)
        {
            // A null part yields null, with no candidate created or changed.
            if (objPart == null)
                return null;

            // A viewer object that is not a ToothPart, or is already the current attachment,
            // returns CurrentAttachment. Every later path returns null, and the result is kept in
            // m_AttachmentLoadFromFileButtonLast instead.
            var tpTemp = objPart.ViewerObject as ToothPart;
            if (tpTemp == null || tpTemp == this.CurrentAttachment)
                return this.CurrentAttachment;

            // Only one candidate is held at a time, so the previous one is disposed before it is
            // replaced.
            if (this.m_AttachmentLoadFromFileButtonLast != null)
            {
                this.m_AttachmentLoadFromFileButtonLast.Dispose();
                this.m_AttachmentLoadFromFileButtonLast = null;
            }
            // The candidate copies the part type and world matrix into the current scene and is
            // marked with SerializationDisabled.
            this.m_AttachmentLoadFromFileButtonLast = new ToothPart(tpTemp.PartType, base.GetScene());
            this.m_AttachmentLoadFromFileButtonLast.MatrixToWorld = tpTemp.MatrixToWorld;
            this.m_AttachmentLoadFromFileButtonLast.SerializationDisabled = true;

            ViewerObject relatedMeshToUse = null;
            // Mesh components are split out only when the click location is finite. With a NaN or
            // infinite location the whole part is used and no question is asked.
            var extractedMeshes = objPart.LocationGlobal.isNaN_Or_Infinity ? null : tpTemp.GetMeshComponents();
            // The nearest component is picked only when there are two or more components and the
            // question box returns anything other than 1.
            if (extractedMeshes != null && extractedMeshes.Count > 1 && 1 != MultiMessageBox.Show("FreeformAttachmentUseAsPart.ExtractClickQuestion", "FreeformAttachmentUseAsPart.ExtractClickQuestion.Yes", "FreeformAttachmentUseAsPart.ExtractClickQuestion.No"))
            {
                relatedMeshToUse = tpTemp;
                // Linear nearest search: nearestDist starts at MaxValue and is passed as the
                // search limit, so each later component only has to beat the best found so far.
                // For example, hits at 3.0 and then 1.5 leave the second component. If nothing is
                // found, tpTemp is used.
                double nearestDist = double.MaxValue;
                foreach (var comp in extractedMeshes)
                {
                    var nearest = comp.findNearestPoint(objPart.LocationGlobal, nearestDist);
                    if (nearest != null)
                    {
                        double nearestDistNew = nearest.LocationGlobal.distanceTo(objPart.LocationGlobal);
                        if (nearestDistNew < nearestDist)
                        {
                            nearestDist = nearestDistNew;
                            relatedMeshToUse = comp;
                        }
                    }
                }
            }
            else
            {
                relatedMeshToUse = tpTemp;
            }
            this.m_AttachmentLoadFromFileButtonLast.SetMeshFrom(relatedMeshToUse, true, true);

            // After the mesh is copied, the split components are disposed, except any that is
            // tpTemp itself.
            if (extractedMeshes != null)
            {
                foreach (var om in extractedMeshes)
                {
                    if (om != null && om != tpTemp)
                        om.Dispose();
                }
                extractedMeshes = null;
            }

            // Mesh data comes from the original part, not from the chosen component. The candidate
            // stays out of the viewer, and its transformation is baked into the mesh.
            this.m_AttachmentLoadFromFileButtonLast.SetMeshData_FromMesh(tpTemp, true);
            this.m_AttachmentLoadFromFileButtonLast.IsAddedToViewer = false;
            this.m_AttachmentLoadFromFileButtonLast.FileName = tpTemp.FileName;
            this.m_AttachmentLoadFromFileButtonLast.ApplyTransformationToMesh();

            // Axis fallback order: stored AttachmentAxisZOnLoad, then OcclusalDirection mesh data,
            // then AxisOcclusal, then the occlusal axis of the teeth. A NaN, infinite or zero
            // vector moves on to the next source. Only the first source counts as fixed; the
            // others are written back further down.
            var axis = tpTemp.GetMeshData_Direction("AttachmentAxisZOnLoad", true) ?? Vec3.NaN;
            var fixedAxis = false;
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
            {
                axis = tpTemp.GetMeshData_Direction("OcclusalDirection", true) ?? Vec3.NaN;
                if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                {
                    axis = tpTemp.AxisOcclusal;
                    if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                        axis = tpTemp.GetAxisOcclusalOfTeeth(true);
                }
            }
            else
            {
                fixedAxis = true;
            }

            // This local keeps the candidate being checked, so that after the await the code can
            // tell whether a newer call replaced the field.
            var tpTempCheckCheck = this.m_AttachmentLoadFromFileButtonLast;
            if (LoadAttachmentProcessor.CheckAttachmentFileForWrongTopologyVertices(tpTempCheckCheck, true) != RetVal.OK)
            {
                var showRepairQuestion = MessageBoxResult.None;
                // The repair question is asked only when the caller allows it and the setting is
                // on (it defaults to true). showRepairQuestion records whether the box appeared,
                // so the reject branch does not show a second message after a No.
                if (allowToRepairOrOtherAsyncCode && ApplicationSettings.AttachmentInFreeformAllowFixTopology.GetValueOrDefault(true)
                && (showRepairQuestion = SolverenMessageBox.Show(Translation.StringFormat("AttachmentFileBrokenAskToRepair", tpTemp.Name + " (" + Translation["Filename"] + ": " + tpTemp.FileName + ")"), this.Title, MessageBoxButton.YesNo)) == MessageBoxResult.Yes)
                {
                    bool failed = false;
                    // The hourglass stays visible until the end of this repair block.
                    using var _ = new DentalBaseDotNet.HourGlassHolder();
                    try
                    {
                        // The check runs again on the async helper. If it still fails, a
                        // UserBreakException carrying the text from
                        // CheckAttachmentFileForWrongTopologyVertices_ThrowsException ends the
                        // work and marks it as failed.
                        await this.AsyncAwaitHelper.callFuncAsync(() =>
                        {
                            if (LoadAttachmentProcessor.CheckAttachmentFileForWrongTopologyVertices(tpTempCheckCheck, true) != RetVal.OK)
                            {
                                throw new UserBreakException(LoadAttachmentProcessor.CheckAttachmentFileForWrongTopologyVertices_ThrowsException(tpTempCheckCheck));
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        // Cancellation and UserBreakException are expected outcomes and are not
                        // reported. Any other exception is reported as a generic exception named
                        // after the repair question.
                        if (!ex.IsOperationCancelledExceptionOrSimilarCause() && !(ex is UserBreakException))
                            ErrorReporting.HandleException(new Exception("AttachmentFileBrokenAskToRepair"));
                    }

                    // was the attachment replaced by a second call of this method in between? or was the old scene deleted?
                    if (this.m_processor == null || this.m_AttachmentLoadFromFileButtonLast != tpTempCheckCheck)
                    {
                        // The stale candidate is disposed, and the newer call or the missing
                        // processor takes precedence.
                        tpTempCheckCheck?.Dispose();
                        return null;
                    }

                    // A final check is run with false as its second argument. If the repair failed
                    // or this check fails, the result is logged as a session event, the candidate
                    // is discarded, and the broken-file message is shown.
                    if (failed || LoadAttachmentProcessor.CheckAttachmentFileForWrongTopologyVertices(tpTempCheckCheck, false) != RetVal.OK)
                    {
                        ErrorReporting.AddSessionEvent($"AttachmentInFreeformAllowFixTopologyFailed(PartName=\"{tpTempCheckCheck.Name}\", FileName=\"{tpTempCheckCheck.FileName}\")");
                        this.m_AttachmentLoadFromFileButtonLast.Dispose();
                        this.m_AttachmentLoadFromFileButtonLast = null;
                        SolverenMessageBox.Show(Translation["AttachmentFileBroken"] + Environment.NewLine + tpTemp.Name + " (" + Translation["Filename"] + ": " + tpTemp.FileName + ")");
                        return null;
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent($"AttachmentInFreeformAllowFixTopologySucceeded(PartName=\"{tpTempCheckCheck.Name}\", FileName=\"{tpTempCheckCheck.FileName}\")");
                    }

                    // fall through to let repaired attachment be loaded
                }
                else
                {
                    this.m_AttachmentLoadFromFileButtonLast.Dispose();
                    this.m_AttachmentLoadFromFileButtonLast = null;

                    // A user who declined the repair gets no further message. If the question was
                    // never shown (repair not allowed or setting off), the broken-file message is
                    // shown instead.
                    if (showRepairQuestion == MessageBoxResult.None)
                        SolverenMessageBox.Show(Translation["AttachmentFileBroken"] + Environment.NewLine + tpTemp.Name + " (" + Translation["Filename"] + ": " + tpTemp.FileName + ")");

                    return null;
                }
            }

            // A derived axis is stored as the Z axis. The X axis is the first axis of the bounding
            // box computed around that Z axis, so a later load finds both directions as mesh data.
            if (!fixedAxis)
            {
                this.m_AttachmentLoadFromFileButtonLast.SetMeshData_Direction("AttachmentAxisZOnLoad", axis);
                this.m_AttachmentLoadFromFileButtonLast.SetMeshData_Direction("AttachmentAxisXOnLoad", this.m_AttachmentLoadFromFileButtonLast.GetBoundingBoxO_XY(axis).GetAxis(0));
            }

            // The candidate records the name of the part it was taken from, and usage statistics
            // are logged once in general and once per part type.
            this.m_AttachmentLoadFromFileButtonLast.SetMeshData_String("AttachmentUseExistingToothPartName", tpTemp.Name);
            SolverenAppInfo.StatisticsLogUsage("FreeformAttachment.UseExistingToothPart");
            SolverenAppInfo.StatisticsLogUsage($"FreeformAttachment.UseExistingToothPartType_{tpTemp.Type}");

            if (tpTemp.IsConfidential)
            {
                // The library signature is looked up only for confidential parts whose stored flag
                // is not positive; a stored 1 skips the lookup.
                if (tpTemp.GetMeshData_Int("BarAttachmentLibrarySigned").GetValueOrDefault(0) <= 0) // 0: previously not checked BAL; -1 was checked and found unsigned
                {
                    var ret = m_AttachmentLoadFromFileButtonLast;
                    var filename = tpTemp.FileName;
                    if (!string.IsNullOrWhiteSpace(filename))
                    {
                        BarProfileFileXML.AttachmentLibraryEntry alEntry = null;
                        // The library's config.xml is expected next to the file. If it is missing,
                        // the path is translated from an older installation's library folder, and
                        // that path is used only when a config.xml exists there.
                        var arF = Path.Combine(Path.GetDirectoryName(filename), "config.xml");
                        if (!File.Exists(arF))
                        {
                            var trans = filename;
                            if (ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref trans, tpTemp.Jaw, true))
                            {
                                var arF2 = Path.Combine(Path.GetDirectoryName(trans), "config.xml");
                                if (File.Exists(arF2))
                                {
                                    filename = trans;
                                    arF = arF2;
                                }
                            }
                        }
                        if (File.Exists(arF))
                        {
                            alEntry = BarLibrary.GetAttachmentInfos(filename, ApplicationSettings.AttachmentShowUnsignedAttachmentsWarnings, out var ask2cancel);
                            // A cancel request from the library check discards the candidate and
                            // returns null without further messages.
                            if (ask2cancel)
                            {
                                if (ret != null)
                                {
                                    ret.Dispose();
                                    ret = null;
                                }
                                return null;
                            }
                        }
                        // The stored flag is 1 for a signed entry, 0 for an unsigned entry, and -1
                        // when no entry was found, which includes the case where no config.xml
                        // exists.
                        ret.SetMeshData_Int("BarAttachmentLibrarySigned", alEntry == null ? -1 : (alEntry.IsSigned ? 1 : 0));
                        // When AttachmentLfCrSgn is set, a confidential attachment without a
                        // signed entry is rejected with an error box and the candidate is cleared.
                        if (ret.IsConfidential && (alEntry == null || !alEntry.IsSigned) && ApplicationSettings.AttachmentLfCrSgn)
                        {
                            SolverenMessageBox.Show(Translation["UnsignedAttachmentWarning"] + Environment.NewLine + "(" + tpTemp.FileName + ")", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            ret.Dispose();
                            this.m_AttachmentLoadFromFileButtonLast = null;
                            return null;
                        }
                    }
                }
            }

            // When the load-from-file button is not active, selecting
            // m_AttachmentLoadFromFileButtonCI hands the candidate to the combo box path;
            // otherwise it is loaded directly.
            if (!AttachmentLoadFromFileButtonActive)
            {
                this.comboBox1.SelectedItem = this.m_AttachmentLoadFromFileButtonCI;
            }
            else
            {
                AttachmentLoadFromFileButton_Load();
            }

            return null;
        }

        private async void AdaptMergedSurgicalGuideToStackedGuides()
        {
            // Nothing runs without a jaw that has surgical guide data.
            if (GetJaw() == null || GetJaw().SurgicalGuideData == null)
                return;

            var proc = m_processor as SurgicalGuideFreeformMergedProcessor;
            if (proc == null)
                return;

            // The current settings are captured before the last early return and restored in
            // finally.
            var enableCancel = ProcessorAsyncSettings.EnableCancel;
            var showBusyControlWhileRunning = ProcessorAsyncSettings.ShowBusyControlWhileRunning;
            // Adaptation is needed only if at least one guide layer is a merged guide that
            // intersects a stacked guide.
            if (GetJaw().SurgicalGuideData.AllSurgicalGuideLayers.FirstOrDefault(sgli => sgli.IsMergedGuideIntersectingWithStackedGuide) == null)
                return;

            try
            {
                // Cancel is enabled, the busy control is suppressed, and progress is shown on the
                // dedicated helper control with a determinate bar.
                ProcessorAsyncSettings.EnableCancel = true;
                ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                asyncHelperControlForGuideAdaption.ProgressBar.IsIndeterminate = false;
                AsyncAwaitHelper.HelperControl = asyncHelperControlForGuideAdaption;
                await AsyncAwaitHelper.callFuncAsync(() => proc.AdaptMergedGuidesToStackedGuides(AsyncAwaitHelper));
            }
            catch (UserBreakException)
            {
            }
            finally
            {
                ProcessorAsyncSettings.EnableCancel = enableCancel;
                ProcessorAsyncSettings.ShowBusyControlWhileRunning = showBusyControlWhileRunning;
                // Backups for all modifiable parts are stored in finally, so they are also written
                // after a user cancel.
                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(proc.GetAllPartsToModify(false));
            }
        }

        private async Task<bool?> CanFreeformGingivaBeSimulatedAsync(bool simulationOnly = false)
        {
            // Candidates are temporary crowns or temporary crown restorations in which at least
            // one tooth has a CrImpreg part. With no candidates the answer is false before any
            // async work starts.
            var toothParts = m_processor.GetAllPartsToModify(true).Where(tp => (tp.PartType == ToothPartType.TempCrown || tp.PartType == ToothPartType.TempCrownRestoration) && tp.Teeth.Any(tp2 => tp2[ToothPartType.CrImpreg] != null)).ToList();
            if (toothParts.Count == 0)
                return false;

            // The using declarations keep the hourglass, the backup synchronizer and the processor
            // settings backup alive to the end of the method. The settings below are changed only
            // after the backup is taken, so they are restored on every exit.
            using var hourGlassHolder = new HourGlassHolder();
            using BackupUpcomingChangesSynchronizer backupUpcomingChangesSynchronizer = BackupUpcomingChangesSynchronizer(true, AsyncAwaitHelper.WatchDog, true, null);
            using var processorSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor);
            ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = FreeformGingivaAdaptInPinkAreaButton;
            ProcessorAsyncSettings.EnableCancel = true;
            try
            {
                var results = new ConcurrentBag<bool>();
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    // For each part, the simulation requirements must be OK. Unless simulationOnly
                    // is set, the external antagonist call must also succeed. Filling-only parts
                    // then pass directly, while others must be exactly of type ToothPart and meet
                    // the stacking bar requirements.
                    foreach (ToothPart tp in toothParts)
                    {
                        if (SimulationRequirements(tp, SimulationType.GingivaAdaptProfile, Settings.FreeformGingivaAdaptSimulationSettings, out _, out bool hasFreeformStackingData, out _, out bool needsAntagonist, out _, stopAfterFirstDetectedSimulationRequirement: true, onlyForTp: tp, considerPrepAntagonistInsteadOfAllAntagonists: false) == RetVal.OK)
                        {
                            if (simulationOnly || BarNotLoadedAnimateExternalAntagonist(tp, simulationOnly, false, new ExternalAntagonistLoadingSettings(needsAntagonist, hasFreeformStackingData)))
                            {
                                if (tp.MakeFillingOnly)
                                {
                                    results.Add(true);
                                }
                                else
                                {
                                    string errorPartTypeAsString = null;
                                    if (tp.GetType() == typeof(ToothPart) && StackingBarRequirements(tp, out errorPartTypeAsString) == RetVal.OK)
                                    {
                                        results.Add(true);
                                    }
                                    else
                                    {
                                        results.Add(false);
                                    }
                                }
                            }
                            else
                            {
                                results.Add(false);
                            }
                        }
                        else
                        {
                            results.Add(false);
                        }
                    }
                });
                // One passing part is enough. For example, results false, true, false give true.
                return results.Any(result => result);
            }
            catch (UserBreakException)
            {
                // A cancel is reported as false rather than null.
                return false;
            }
        }

        private async Task<List<ToothPart>> AdaptGingivaToThimbleCrownsAsync()
        {
            // Only wax-up base processors are supported; for others null is returned.
            var processor = m_processor as FreeformVirtualWaxUpBaseProcessor;
            if (processor == null)
                return null;

            var aw = AsyncAwaitHelper;
            // The control is disabled and thickness visualization is turned off while the
            // adaptation runs. The earlier value is restored in finally, where a null setting
            // becomes false.
            IsEnabled = false;
            var gingivaThicknessVisualizationEnabled = processor.GingivaThicknessVisualizationEnabled.GetValueOrDefault(false);
            try
            {
                processor.GingivaThicknessVisualizationEnabled = false;
                aw.ShowHourGlass(Window.GetWindow(this), true, Translation["GingivaAdaptToThimbleCrown"], true, false, null, null);
                // The hourglass with a translated caption is shown on the window that contains
                // this control. The adapted parts are returned, or null on cancel.
                return await aw.callFuncAsync(() => AdaptGingivaToThimbleCrowns(aw));
            }
            catch (UserBreakException)
            {
                return null;
            }
            finally
            {
                aw.HideHourGlass();
                processor.GingivaThicknessVisualizationEnabled = gingivaThicknessVisualizationEnabled;
                IsEnabled = true;
            }
        }
    }
}
