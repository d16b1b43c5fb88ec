using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessors.ViewModels.Interface;
using System;
using DentalBaseDotNet;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls
{
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        public async Task<bool> PrepareActionAsync()
        {
            // With no processor, preparation counts as successful.
            if (m_processor == null)
                return true;

            // This runs before PrepareAction and the selection filter, so both run after the part
            // info has been set.
            MergePartsHelper12();

            m_processor.PrepareAction();
            await HandleShapeEditorSelectionFilterAsync();

            this.IsPrepareActionRun = false;
            // The run id is kept so that files exported in Processor_PartsMerged are tagged with
            // it.
            this.myMergeRunId = m_processor.Run();
            return true;
        }
        public bool UiMaterialComboBoxAdjustable { get; }
        public bool UseNextStepOption { get; set; }

        /// <summary>
        /// Stop the processor.
        /// </summary>
        /// <returns>true if processor stopped normally, otherwise false</returns>
        public bool StopAction()
        {
            if (m_processor == null)
                return true;

            AsyncOperationWatchDog watchDogForCancellation = new AsyncOperationWatchDog();
            // The field always holds the watchdog of the latest stop. The continuation clears it
            // only if no later StopAction has replaced it, so an older stop never wipes a newer
            // watchdog.
            this._Handle_m_processor_MergePartsProcessorStoppedWatchDog = watchDogForCancellation;
            m_processor.WatchDogContinueAction(watchDogForCancellation, (_)=>
            {
              if(this._Handle_m_processor_MergePartsProcessorStoppedWatchDog == watchDogForCancellation)
                {
                    this._Handle_m_processor_MergePartsProcessorStoppedWatchDog = null;
                }
              
            });
                m_processor.StopAction();

            return true;
        }

        private void Processor_PartsMerged(object sender, EventArgs e)
        {
            var jaw = GetJaw();
            // This is null when the sender is not a MergePartsProcessor. Nothing is exported then.
            var watchDogForCancellation = (sender as MergePartsProcessor)?.WatchDogForCancellation;

            if (sender != null && watchDogForCancellation != null && jaw != null)
            {
                // Only parts whose save name contains "huhu_main" are written for production. All
                // modified parts still go to the construction info export below.
                var partsToSave = (from part in m_processor.GetAllPartsToModify(false) where part.SaveFileName.Contains("huhu_main") select part).ToList();

                // Copied to a local so the completion callback tags the files with the run that
                // raised this event, even if a new Run has stored another id by then.
                var myMergeRunId = this.myMergeRunId;
                var exportWatchDog = watchDogForCancellation;

                AsyncAwaitHelper.callFuncAsync(() => {

                    var result = ConstructionInfoFileWriter.ExportConstructionInfoFiles(jaw, m_processor.GetModifiedParts(), partsToSave, Title, exportWatchDog);
                    List<Task<RetVal>> tasks = new();
                    foreach (var part in partsToSave)
                    {
                        tasks.Add(Task.Run(() => { return part.SaveToFileForProduction(part.SaveFileName, exportWatchDog);  }));
                    }
                    // The export result is returned only after every production file has been
                    // written, so the callback never sees a run whose saves are still in progress.
                    // If any save throws, WaitAll throws an AggregateException. The RetVal of each
                    // save is not checked.
                    Task.WaitAll(tasks.ToArray());
                    return result;

                },
                    (a) => {
                        // The finished task is removed from the export list only if that list
                        // exists.
                        this.ParameterTableExportTasks?.Remove(a);

                        // Construction info files are added only when the run was not cancelled.
                        if (exportWatchDog == null || exportWatchDog.IsCanceled == false)
                        {
                               if (a.ReturnValue != null)
                               {
                                   AddConstructionInfoFiles(a.ReturnValue, myMergeRunId);
                               }
                        }

                    },
                    watchDogForCancellation: watchDogForCancellation,
                    showProgress: false);
                watchDogForCancellation = null;
            }
            else
            if(m_processor.AntagonistTooth == null && watchDogForCancellation == null)
                StopAction();
        }


        public async Task<bool> InitUIAsync()
        {
            // An exact type comparison, so a processor of a derived type is also rejected.
            if (m_processor == null || m_processor.GetType() != typeof(MergePartsProcessor))
                // init was perhaps already called before - should not be called twice
                return false;
          
                var t = GetJaw();
                if (t == null)
                    return false;

                // Teeth is assigned before ApplicableTeeth is read. The report processor below
                // keeps the same order.
                m_processor.Teeth = t.Teeth;

                if (m_processor.ApplicableTeeth == null || m_processor.ApplicableTeeth.Count <= 0)
                {
                    ShowNoApplicableToothErrorMessage();

                    DisableAddPartButtonAndShowWarning();

                    return false;
                }

                m_processor.SetScene(GetScene());

                // The warning and error callbacks are set only when the container and its GUI
                // helper are the concrete types. Otherwise the processor keeps its own.
                if (DentalInstancesContainer.Instance is DentalInstancesContainer && ((DentalInstancesContainer)DentalInstancesContainer.Instance).DentalGUIHelper is IDentalGUIHelper)
                {
                    m_processor.MessageWarning = ((IDentalGUIHelper)DentalInstancesContainer.Instance.DentalGUIHelper).ShowWarning;
                    m_processor.MessageError = ((IDentalGUIHelper)DentalInstancesContainer.Instance.DentalGUIHelper).ShowError;
                }

                m_processor.WarningDuringPlanningRequest = WarningDuringPlanningRequest;

                // Each successful call attaches these handlers again, so a second successful call
                // would attach each one twice.
                m_processor.PropertyChanged += Processor_PropertyChanged;

                m_processor.PartsMerged += Processor_PartsMerged;
                
                m_processor.MergePartsTaskDisposed += Processor_MergePartsTaskDisposed;

                GetSelectedModelTypeLibraryEntryVm();

                UpdateModelTypeLibraryVM();
                DentalConfig.ToothModelLibraryManager.ModelTypeRegisteredEvent += ModelTypeRegisteredEvent;
            

            return true;
        }

        private void Processor_MergePartsTaskDisposed(object? sender, EventArgs e)
        {
            // A disposed merge task stops the step only when there is no antagonist tooth.
            if (sender is MergePartsProcessor mp && mp.AntagonistTooth == null)
            {
                this.StopAction();
            }
        }

        public async Task<bool> HandleShapeEditorSelectionFilterAsync()
        {
            var logger = ConfigBase.Log;
            logger.Debug(" Begin HandleShapeEditorSelectionFilterAsync");

                Func<ToothPart, bool> checkValidityOfPartsThatWillBeMergedAndSavedNow = p =>
                {
                    if (p == null)
                        return false;
                    if (!ToothPartTypeHelper.CheckValidityOfPartsThatWillBeMergedAndSavedNow(p))
                    {
                        return false;
                    }
                    if (DentalData.Config.ApplicationSettings.PremillAbutmentsUseColliderIgnoreToothModelsThatHaveVirtualWaxupInMerging)
                    {
                        //Tooth models are ignored if their tooth also holds a virtual waxup
                        if (p.PartType == ToothPartType.PONTICBASE || p.PartType == ToothPartType.PONTICCUTBACK || p.PartType == ToothPartType.TOOTHMODELCUTBACK || p.PartType == ToothPartType.TOOTHMODELBASE)
                        {
                            var tooth = p.Tooth;
                            if (tooth != null)
                            {
                                if (tooth[ToothPartType.VIRTUALWAXUP] != null || tooth[ToothPartType.VIRTUALWAXUPCUTBACK] != null)
                                    return false;
                            }
                        }
                    }
                    if (!DentalData.Config.ApplicationSettings.PremillAbutmentsUseColliderIgnorePonticToothModelsBeforeMerging)
                    {
                        if (p.PartType == ToothPartType.PONTICBASE || p.PartType == ToothPartType.PONTICCUTBACK)
                            return false;
                    }
                    return true;
                };

           
                // Features of some 'Model Part Processors' will not be valid, if Merge Parts will have been previously executed on the selected output parts.
                // In this case, those processors should be disabled and the corresponding hints shown to the user.
                {
                    // Check whether the selected parts contain any of the new parts (which can only be generated by this particular processor);
                    bool blockMergeParts = m_processor.GetAllPartsToModify(false).Any(p => p.GetProcessorsUsed(m_processor.GetType()));

                    // Any modified part already produced by a processor of this type means Merge
                    // Parts has run on the selection before.
                    if (blockMergeParts)
                    {
                        DisableAddPartButtonAndShowWarning();
                    }
                }

                await DisableProcessorForToolbarShapeEditorWhoseProcessedPartsCannotBeProcessedAsync();

                IList<Point> selectedPoints = null;

                {
                    if (GetScene() != null)
                    {
                        // Refresh teethVersions to ensure correct value has been read
                        ((DentalProcessors.DentalCaseDataContext)GetScene().DataContext).Restore();

                        // Get the selected points
                        selectedPoints = ((DentalProcessors.DentalCaseDataContext)GetScene().DataContext).SelectedPoints;
                    }
                    else
                        EnableAddPartButtonAndHideWarning();
                }


                // selectedPoints stays null when there is no scene.
                if (!DentalHelperLib.GapSizeHelper.CheckGapSizeThreshold(GetJaw(), selectedPoints, IgnoreGapCriterion))
                {
                    DisableAddPartButtonAndShowWarning();
                }

                // int.MaxValue turns off the neighbour distance limit while gaps are ignored.
                m_processor.MaxDistanceBetweenToothPartsAndTheirNeighbours = IgnoreGapCriterion ? int.MaxValue : 2;
                logger.Debug(" End HandleShapeEditorSelectionFilterAsync");
                return true;
        }

        /// <summary>
        /// Creates a vector from two vectors by applying the minimum operator pointwise.
        /// </summary>
        /// <param name="v1"> The first input vector.</param>
        /// <param name="v2"> The second input vector.</param>
        /// <returns> The pointwise minimal vector.</returns>
        private static Vector3d? Min(Vector3d? v1, Vector3d? v2)
        {
            // The result is null if either input is null, not the other value.
            if (!v1.HasValue || !v2.HasValue)
                return null;

            else
                return new Vector3d(Math.Min(v1.Value.X, v2.Value.X), Math.Min(v1.Value.Y, v2.Value.Y), Math.Min(v1.Value.Z, v2.Value.Z));
        }

        /// <summary>
        /// Creates a vector from two vectors by applying the maximum operator pointwise.
        /// </summary>
        /// <param name="v1"> The first input vector.</param>
        /// <param name="v2"> The second input vector.</param>
        /// <returns> The pointwise maximum vector.</returns>
        private static Vector3d? Max(Vector3d? v1, Vector3d? v2)
        {
            // The result is null if either input is null, not the other value.
            if (!v1.HasValue || !v2.HasValue)
                return null;

            else
                return new Vector3d(Math.Max(v1.Value.X, v2.Value.X), Math.Max(v1.Value.Y, v2.Value.Y), Math.Max(v1.Value.Z, v2.Value.Z));
        }

        public void GetPrepareActionParameter()
        {
            // Checks if the current selection consists of empty teeth only, i.e. if there is no constructioninfo of the selected teeth for the merge parts processor
            var selectedTeethWithEmptyConstructionInfo = GetJaw().Teeth.Where(t => ((DentalProcessors.DentalCaseDataContext)m_processor.Scene.DataContext).SelectedPoints.Contains(t.ToothNumber));
            // When every selected jaw tooth is without reconstruction, this step ends after an info
            // notice. The gap check below is then skipped.
            if (selectedTeethWithEmptyConstructionInfo.Count() > 0 && selectedTeethWithEmptyConstructionInfo.All(t => DentalData.ReconstructionTypeCollection.TeethWithoutReconstruction.Contains(t.ReconstructionType)))
            {
                if (!UseNextStepOption)
                {
                    // If the processor is not the next step option, no button is shown and a normal info is printed that nothing will be done.
                    DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["ProcessorPlanningInfo.NoDefinedConstructionInfo"], ConfigBase.Translation["UI.MergeParts"],
                            System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    // If the processor is the next step option, the shown info also provides the option to deactivate the processor.
                    var disableProcessorAnswer = DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["ProcessorPlanningInfoAndQuestion.NoDefinedConstructionInfo"], ConfigBase.Translation["UI.MergeParts"],
                        System.Windows.MessageBoxImage.Information, true, ButtonConstants.YesCancel, new string[] { ConfigBase.Translation["NextStepOption.ButtonYes"],
                                ConfigBase.Translation["NextStepOption.ButtonNo"] });
                    // The answer is matched against the translated text of the yes button, so it
                    // must be the same key as the first entry of the button array above.
                    if (disableProcessorAnswer.ShowDialog() == true && (string)disableProcessorAnswer.Result == ConfigBase.Translation["NextStepOption.ButtonYes"])
                    {
                        SetState(DentalProcessors.ProcessorState.Disabled, true);
                    }
                }
                // The add part button is enabled on both branches before the early return.
                EnableAddPartButtonAndHideWarning();
                return;
            }


            EnableAddPartButtonAndHideWarning();

            // Suppress displaying gap size information in case the underlying processor is automatic.
            // Warnings about errors during processor planning are displayed anyway.
            if (!m_processor._PropertyChanged_call_MaxDistanceBetweenToothPartsAndTheirNeighbours)
            {
                if (!DentalHelperLib.GapSizeHelper.CheckGapSizeThreshold(GetJaw(), ((DentalProcessors.DentalCaseDataContext)GetScene().DataContext).SelectedPoints, IgnoreGapCriterion, true))
                {
                    DentalGUIHelper.SolverenNotification.Show(DentalHelperLib.GapSizeHelper.GapSizeInfoToShow, DentalHelperLib.GapSizeHelper.GapSizeInfoToShowHead,
                            System.Drawing.SystemIcons.Warning.ToImageSource());
                }
            }
            return;


        }

        /// <summary>
        /// Unlike MergePartsHelper12, this also changes PartType to MERGEPARTS. Part info is set
        /// for every modified part whose type matches the merge order type.
        /// </summary>
        public void MergePartsHelper11()
        {
            // first wise/dental tooth in this list will be merged so place the 
            // dental tooth with higher priority first
            var toothPartTypes = new SelectToothPartTypeFunctor[] { ToothPartTypeHelper.Order[ProcessorNames.MergeParts] };


            Jaw jaw = null;
            foreach (var p in m_processor.GetAllPartsToModify(false))
            {
                // The jaw is taken from the first modified part and reused for all later parts.
                if (jaw == null)
                    jaw = p.Tooth.Jaw;
                foreach (var toothPartTypeFunctor in toothPartTypes)
                {
                    var toothPartType = toothPartTypeFunctor();
                    var modelType = ((MergePartsProcessor)m_processor).MaterialType;
                    if (p.PartType == toothPartType)
                    {
                        p.PartType = ToothPartType.MERGEPARTS;

                        // The last argument is the tooth's position in the jaw's teeth. For
                        // example, the third tooth gives "2", and a tooth not in the list gives
                        // "-1".
                        p.SetPartInfo(ToothPartType.MERGEPARTS, modelType, "", "" + jaw.Teeth.ToList().IndexOf(p.Tooth));
                    }
                }
            }
        }

        /// <summary>
        /// This sets only the part info to MERGEPARTS and leaves PartType unchanged.
        /// </summary>
        public void MergePartsHelper12()
        {
            // The signature check runs once beside it (its own MergePartsHelper12, in MergePartsProcessorControl.xaml.cs).
            ((IMergePartsHelper12)this).MergePartsHelper12();

            // first wise/dental tooth in this list will be merged so place the 
            // dental tooth with higher priority first
            var toothPartTypes = new SelectToothPartTypeFunctor[] { ToothPartTypeHelper.Order[ProcessorNames.MergeParts] };


            Jaw jaw = null;
            foreach (var p in m_processor.GetAllPartsToModify(false))
            {
                if (jaw == null)
                    jaw = p.Tooth.Jaw;
                foreach (var toothPartTypeFunctor in toothPartTypes)
                {
                    var toothPartType = toothPartTypeFunctor();
                    var modelType = ((MergePartsProcessor)m_processor).MaterialType;
                    if (p.PartType == toothPartType)
                    {
                        p.SetPartInfo(ToothPartType.MERGEPARTS, modelType, "", "" + jaw.Teeth.ToList().IndexOf(p.Tooth));
                    }
                }
            }
        }

        private async Task PrintProstheticPlanningSheetAsync()
        {
            if (DentalData.Config.ApplicationSettings.TotalProsthesisProstheticReportingCreateReportAfterPartsHaveBeenMerged)
            {
                try
                {
                    using (var prostheticReportProcessor = new ProstheticReportingProcessor())
                    {
                        prostheticReportProcessor.WatchDog = this.AsyncAwaitHelper.WatchDog;
                        prostheticReportProcessor.Teeth = GetJaw().Teeth;
                        // Returning here still disposes the report processor through using.
                        if (prostheticReportProcessor.ApplicableTeeth.Count == 0)
                            return;

                        prostheticReportProcessor.SetScene(GetScene());

                        prostheticReportProcessor.PrepareAction();

                        var planningReportData = await this.AsyncAwaitHelper.callFuncAsyncMultiple(prostheticReportProcessor.PrepareContentCalls(true));

                        await ProstheticReportingHelper.CreateReport(GetJaw(), planningReportData, true, this.AsyncAwaitHelper);

                        // This is reached only when report creation succeeded.
                        prostheticReportProcessor.FinalizeAction();

                    }
                }
                catch (UserBreakException) { throw; }
                catch (Exception ex)
                {
                    DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReportError"] + "  " + ex.Message, ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReport"], MessageBoxImage.Error);
                }
            }
        }
    }
}
