/*
 * Keeps a crown-generation panel's tooth lists, result combo box and status flags in step with the
 * shared CrownGeneration service singleton. UpdateUIBasedOnCrownGenerationStatusOrJaw reconciles
 * the calculating and not-started tooth lists with the service while holding its result-processing
 * lock, and reschedules itself at idle priority when it or related handlers are busy.
 * ResultReceived aligns each finished part to the jaw, records its part information, inserts or
 * refreshes the per-tooth result entry and then reruns the status update.
 * LoadExistingGeneratedCrowns builds the same entries from results already stored on the teeth,
 * and AddCrownGenerationResult keeps entries ordered by tooth number and appends the all-teeth
 * entry once a second item exists.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils.Threading.Tasks;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using DentalData;
using DentalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DentalProcessorControls
{

    /// <summary>
    /// Interaction logic for CloudBackendCrownGenerationProcessorControl.xaml
    /// </summary>
    public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
    {
        #region private Functions
        private void UpdateUIBasedOnCrownGenerationStatusOrJaw()
        {
            if (m_processor == null || DentalServices.CrownGeneration.Instance == null)
            {
                return;//see desinger or hidden proccontrol
            }
            if (IsHiddenProcessorControlMode)
            {
                return;
            }

            IDisposable lockRunAccess = null;
            try
            {
                // If this method, the alternative-model prompt or queued service events are still
                // in flight, one rerun is queued at ApplicationIdle priority instead. The Pending
                // check keeps at most one queued rerun, so bursts of calls collapse into a single
                // later pass.
                if ((_UpdateUIBasedOnCrownGenerationStatusOrJawRunning || _AskToUseThisToothModelAlternativeIfRequiredRunning || _CrownGeneration_Events_Pending > 0))
                {
                    if (_UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp?.Status != System.Windows.Threading.DispatcherOperationStatus.Pending)
                    {
                        //schedule low
                        _UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, () =>
                        {
                            UpdateUIBasedOnCrownGenerationStatusOrJaw();
                        });
                    }
                    return;
                }

                //wait for CrownGeneration.ProcessCrownGenerationResult
                lockRunAccess = CrownGeneration.Instance.GetLockProcessCrownGenerationResultRunOperation();

                // The busy flag is set only after the lock is obtained; the finally block always
                // disposes the lock (null-safe) and clears the flag, so an exception here cannot
                // leave later calls deferring forever.
                _UpdateUIBasedOnCrownGenerationStatusOrJawRunning = true;
                //sync with crown generation process

                //remove processed tooth models from running teeth lists
                bool triggerIsCrownGenerationCalculating = false;
                // A null list and an empty list from the service are handled the same way, as
                // "nothing is calculating".
                List<Tooth> teethInCalculation = CrownGeneration.Instance.GetTeethWhereCalculationIsInProcess(m_processor.ApplicableTeeth);
                if (teethInCalculation != null && teethInCalculation.Count > 0)
                {
                    // Updates the bound collection in place: first removes teeth that stopped
                    // calculating, then adds newly calculating ones, so teeth present in both keep
                    // their existing entries.
                    CrownGenerationCalculatingForTeeth.Where(x => !teethInCalculation.Contains(x)).ToList().ForEach((x) =>
                    {
                        CrownGenerationCalculatingForTeeth.Remove(x);
                    });
                    teethInCalculation.Where(x => !CrownGenerationCalculatingForTeeth.Contains(x)).ToList().ForEach((x) =>
                    {
                        CrownGenerationCalculatingForTeeth.Add(x);
                    });
                    if (!IsCrownGenerationCalculating)
                    {
                        // The property and its notification change only on a real transition,
                        // avoiding redundant UI updates.
                        IsCrownGenerationCalculating = true;
                        RaisePropertyChanged(() => IsCrownGenerationCalculating);
                    }
                }
                else
                {
                    CrownGenerationCalculatingForTeeth.Clear();
                    if (IsCrownGenerationCalculating)
                    {
                        IsCrownGenerationCalculating = false;
                        // Records the calculating-to-finished transition; later steps use it to
                        // enable crown feedback and to offer alternative tooth models.
                        triggerIsCrownGenerationCalculating = true;
                        RaisePropertyChanged(() => IsCrownGenerationCalculating);
                    }
                }

                //keep not started teeth up to date
                List<Tooth> oldNotStartedForTeeth = new List<Tooth>(CrownGenerationNotStartedForTeeth);
                // A tooth counts as not started when it has no result entry, is not calculating,
                // and its activation mode (NotSet when the parameter is missing) compares greater
                // than or equal to zero.
                List<Tooth> notStartedTeeth = m_processor.ApplicableTeeth.Where(t => !CrownGenerationResults.Any(result => result.Tooth == t) && !CrownGenerationCalculatingForTeeth.Contains(t) && t.GetConstructionParamAsEnum<CrownGenActivationMode>(ConstructionParam.CrownGenerationActivationMode, CrownGenActivationMode.NotSet) >= 0).ToList();
                if (notStartedTeeth.Count > 0)
                {
                    CrownGenerationNotStartedForTeeth.Where(x => !notStartedTeeth.Contains(x)).ToList().ForEach((x) =>
                    {
                        CrownGenerationNotStartedForTeeth.Remove(x);
                    });
                    notStartedTeeth.Where(x => !CrownGenerationNotStartedForTeeth.Contains(x)).ToList().ForEach((x) =>
                    {
                        CrownGenerationNotStartedForTeeth.Add(x);
                    });
                }
                else
                {
                    CrownGenerationNotStartedForTeeth.Clear();
                }
                // SequenceEqual also compares order, so the submit selection is reset only when
                // the list actually changed against the snapshot taken before the update.
                if (!oldNotStartedForTeeth.SequenceEqual(CrownGenerationNotStartedForTeeth))
                {
                    TeethSelectedForSubmitSetToCrownGenerationNotStartedForTeeth(true);
                }

                //cleanup removed tooth models from info dictionary
                if (CrownGenerationFinishedToothPartInformationToParts != null && CrownGenerationFinishedToothPartInformationToParts.Count > 0 && CrownGenerationResults != null && CrownGenerationResults.Count() > 0)
                {
                    // Keys are copied with ToList because entries are removed inside the loop.
                    // Parts that lost their tooth or have no triangles are dropped, and only when
                    // at least one result entry exists.
                    foreach (var toothPart in CrownGenerationFinishedToothPartInformationToParts.Keys.ToList())
                    {
                        if (toothPart.Tooth == null || toothPart.TriangleCount == 0)
                        {
                            CrownGenerationFinishedToothPartInformationToPartsRemovePart(toothPart);
                        }
                    }
                }

                //build and maintain results view
                if (CurrentResultTooth != null)
                {
                    // Reselects the part info of the current result, since entries may have
                    // changed above.
                    CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(false);
                }

                if (CrownGenerationFinishedToothPartInformationToParts?.Count > 0)
                {
                    // Crown feedback is enabled only on the transition to finished and only when
                    // finished part information exists.
                    if (triggerIsCrownGenerationCalculating)
                    {
                        AllowCrownFeedbackUpdate(true);
                    }

                    // The alternative-model prompt runs only when no calculation is running,
                    // including the pass that just saw it finish.
                    if (triggerIsCrownGenerationCalculating || !IsCrownGenerationCalculating)
                    {
                        AskToUseThisToothModelAlternativeIfRequired(false);
                    }
                }
                UpdateCurrentState();

            }
            finally
            {
                // Releasing the lock lets the service's result processing run again; it must
                // happen on every path out of the try block.
                lockRunAccess?.Dispose();

                _UpdateUIBasedOnCrownGenerationStatusOrJawRunning = false;
            }
        }
        #region Instant Anatomic
        /// <summary>
        /// True only when both application settings are on and the morphing view model reports it
        /// has loaded.
        /// </summary>
        public bool InstantAnatomicToothMorphingLoaded => DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationInstantAnatomicToothMorphingActive && DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationInstantAnatomicToothMorphingUIVisible && InstantAnatomicToothMorphingViewModel.IsLoaded;
        private void PostProcessingTabIsActivating()
        {
            if (m_processor == null)
            {
                //designer
                return;
            }
            // Opening the post-processing tab adopts the selected alternative tooth models and may
            // start the morphing load.
            UseCurrentSelectedAlternativeToothModelsAsTooth(true);
        }
        private void InstantAnatomicToothMorphingViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_processor == null)
            {
                return;
            }
            if (InstantAnatomicToothMorphingViewModel == null)
            {
                return;
            }
            // A change in part interaction permission refreshes visibilities; an IsLoaded change
            // re-raises InstantAnatomicToothMorphingLoaded because that property is computed and
            // raises nothing by itself.
            if (e.PropertyName == nameof(InstantAnatomicToothMorphingViewModel.PartInteractionCurrentlyAllowed))
            {
                UpdatePartVisibilities();
            }
            if (e.PropertyName == nameof(InstantAnatomicToothMorphingViewModel.IsLoaded))
            {
                RaisePropertyChanged(nameof(InstantAnatomicToothMorphingLoaded));
            }
        }
        #endregion
        private void LoadExistingGeneratedCrowns()
        {
            List<Tooth> teethWithExistingCrownGenerationResults = CrownGeneration.Instance.GetTeethWhereCalculationCreatedAResult(m_processor.ApplicableTeeth);
            if (teethWithExistingCrownGenerationResults != null)
            {
                // Teeth whose stored result has no finished parts are dropped, so an empty list
                // skips loading.
                teethWithExistingCrownGenerationResults.RemoveAll((t) => CrownGenerationFinishedForToothPartsInTooth(t).Count == 0);
            }
            if (teethWithExistingCrownGenerationResults != null && teethWithExistingCrownGenerationResults.Count > 0)
            {
                // All applicable teeth are visited, not only the filtered ones; a tooth gets a
                // result entry only if at least one recognised crown-generation part produced part
                // information.
                foreach (var tooth in m_processor.ApplicableTeeth)
                {
                    CrownGenerationResultsForToothViewModel toothTweak = new CrownGenerationResultsForToothViewModel()
                    {
                        Tooth = tooth
                    };
                    foreach (var part in CrownGenerationFinishedForToothPartsInTooth(tooth))
                    {
                        if (CrownGenerationToothPartInformation.IsCrownGenerationToothPart(part))
                        {

                            // Each stored part is aligned to the jaw scan transform before its
                            // information is read and registered.
                            CorrectPlacementProcessor.MakeToothModelTransformationMatrixToTheJawScanTransformationMatrix_And_UpdateAxisForTooth(tooth, part);
                            CrownGenerationToothPartInformation toothPartInfo = new CrownGenerationToothPartInformation(part);
                            toothTweak.GeneratedPartsInfos.Add(toothPartInfo);
                            // Indexing by part overwrites any earlier entry for the same part
                            // instead of throwing on duplicates.
                            CrownGenerationFinishedToothPartInformationToParts[part] = toothPartInfo;
                            // Once true, the flag stays true: any part carrying an acceptance
                            // type, a rating or at least one feedback entry marks the UI as
                            // initialised with feedback.
                            _DidInitUIWithFeedback = _DidInitUIWithFeedback || toothPartInfo.UserAcceptanceType.HasValue || toothPartInfo.UserRating.HasValue || toothPartInfo.UserFeedback?.Count > 0;
                        }
                    }
                    if (toothTweak.GeneratedPartsInfos.Any())
                    {
                        AddCrownGenerationResult(toothTweak);
                    }
                }

                // Auto-selection runs once, after all entries are added.
                CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(true);
                RaisePropertyChanged(nameof(LoadExistingGeneratedCrowns));
            }
        }
        void ResultReceived(DentalServices.CrownGeneration.RunningTaskInformation taskInformation, DentalServices.CrownGeneration.CreatedResultInformation finishedWithThisResult)
        {
            if (m_processor == null)
            {
                return;
            }
            // Results for teeth outside this control still refresh the status; if nothing is
            // calculating any more, visibilities are updated and the morphing load is started
            // without awaiting it.
            if (finishedWithThisResult == null || !m_processor.ApplicableTeeth.Any(t => t.ToothNumber == finishedWithThisResult.ToothNumber))
            {//not for this crown gen control
                UpdateUIBasedOnCrownGenerationStatusOrJaw();
                if (!IsCrownGenerationCalculating)
                {
                    UpdatePartVisibilities();
                    LoadInstantAnatomicToothMorphing().Forget("CrownGenLoadInstantAnatomicToothMorphing_ResultReceivedNothing");
                }
                return;
            }
            // The part may be null when the reference or its target is missing; every later step
            // that uses it checks for that.
            ToothPart myResultToothPart = finishedWithThisResult.RefToothPartWereResultWasStoredTo?.Target;
            if (myResultToothPart != null && myResultToothPart.Tooth != null)
            {//MAP ToothPart TO JAW (rescan was not perfect aligned to the scan bevor..)
                CorrectPlacementProcessor.MakeToothModelTransformationMatrixToTheJawScanTransformationMatrix_And_UpdateAxisForTooth(myResultToothPart.Tooth, myResultToothPart);
            }

            CrownGenerationToothPartInformation toothPartInfo = finishedWithThisResult.CrownGenerationToothPartInformation;
            // Part information is built locally when the service did not supply it and the part is
            // a crown-generation part.
            if (toothPartInfo == null && myResultToothPart != null && CrownGenerationToothPartInformation.IsCrownGenerationToothPart(myResultToothPart))
            {
                toothPartInfo = new CrownGenerationToothPartInformation(myResultToothPart);
            }
            if (myResultToothPart != null && _instantAnatomicToothMorphingBackupIdsInitial != null)
            {
                // The newly received part is taken out of the initial morphing backup set.
                _instantAnatomicToothMorphingBackupIdsInitial.Remove(myResultToothPart);
            }
            if (myResultToothPart != null)
            {
                // The jaw matrix is applied to the mesh first, and the tooth axis is then
                // recomputed from the transformed part.
                myResultToothPart.ApplyTransformationToMeshUsingJawMatrix();
                CorrectPlacementProcessor.UpdateAxisForTooth(myResultToothPart.Tooth, myResultToothPart);
            }
            if (myResultToothPart != null && toothPartInfo != null)
            {
                //store info
                if (CrownGenerationFinishedToothPartInformationToParts.ContainsKey(myResultToothPart))
                {
                    // A different information object for an already known part replaces the old
                    // entry through the removal helper first; the same object is left untouched.
                    if (CrownGenerationFinishedToothPartInformationToParts[myResultToothPart] != toothPartInfo)
                    {
                        CrownGenerationFinishedToothPartInformationToPartsRemovePart(myResultToothPart);
                        CrownGenerationFinishedToothPartInformationToParts[myResultToothPart] = toothPartInfo;
                    }
                }
                else
                {
                    CrownGenerationFinishedToothPartInformationToParts[myResultToothPart] = toothPartInfo;
                }
            }
            else if (myResultToothPart != null)
            {
                // A part that arrives without usable information loses any stale entry.
                CrownGenerationFinishedToothPartInformationToPartsRemovePart(myResultToothPart);
            }
            // Parts with geometry are recorded once each as received while the processor was open.
            if (myResultToothPart != null && myResultToothPart.TriangleCount > 0 && !PartsReceivedWhileProcessorWasOpen.Contains(myResultToothPart))
            {
                PartsReceivedWhileProcessorWasOpen.Add(myResultToothPart);
            }

            int existingEntryIndex = -1;
            // Entries are matched by tooth number; an existing entry's combo box position is kept
            // so it can be replaced in place.
            CrownGenerationResultsForToothViewModel result = CrownGenerationResults.FirstOrDefault(result => result.Tooth.ToothNumber == finishedWithThisResult.ToothNumber);
            if (result == null)
            {
                // The result's own tooth is preferred when its tooth number is valid; otherwise
                // the applicable tooth with the same number is used.
                Tooth toothToUse = (finishedWithThisResult.Tooth != null && finishedWithThisResult.Tooth.HasValidToothNumber) ? finishedWithThisResult.Tooth : m_processor.ApplicableTeeth.FirstOrDefault(t => t.ToothNumber == finishedWithThisResult.ToothNumber);
                result = new CrownGenerationResultsForToothViewModel()
                {
                    Tooth = toothToUse
                };
            }
            else
            {
                existingEntryIndex = CrownGenerationResultsComboBoxItems.IndexOf(result);
            }
            result.GeneratedPartsInfos.Add(toothPartInfo);
            if (existingEntryIndex < 0)
            {
                // New entries go through AddCrownGenerationResult so ordering and the all-teeth
                // entry are handled; existing entries are reassigned at their current index.
                AddCrownGenerationResult(result);
            }
            else
            {
                CrownGenerationResultsComboBoxItems[existingEntryIndex] = result;
            }

            // With auto-switch on, the new part becomes the entry's current one; otherwise the
            // entry chooses its own selection.
            bool wannaSwitchToNewCloudResult = DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationAutoSwitchToNewCloudResults;
            if (wannaSwitchToNewCloudResult && toothPartInfo != null)
            {
                result.CurrentToothPartInfo = toothPartInfo;
            }
            else
            {
                result.CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(false);
            }
            // A first result always becomes the selected entry when nothing is selected.
            if (CurrentResultTooth == null && CrownGenerationResultsComboBoxItems.Any())
            {
                CurrentResultTooth = CrownGenerationResultsComboBoxItems.FirstOrDefault();
            }

            if (wannaSwitchToNewCloudResult)
            {
                // Example: a task submitted for two teeth has a count of 2, so the view switches
                // to the all-teeth entry when it is present; a single-tooth task shows its own
                // entry unless the all-teeth entry is already shown.
                bool isWholeJawSubmit = 
                    (taskInformation?.Teeth?.Count ?? 0) > 1 ||
                    CurrentResultTooth is CrownGenerationResultsForAllTooth;
                if (CrownGenerationResultsComboBoxItems.Contains(MyResultForAllTeeth) && isWholeJawSubmit)
                {
                    CurrentResultTooth = MyResultForAllTeeth;
                }
                else
                {
                    CurrentResultTooth = result;
                }
            }

            // The status update runs before feedback and antagonist-distance handling so those
            // steps see the current calculating state.
            UpdateUIBasedOnCrownGenerationStatusOrJaw();
            AllowCrownFeedbackUpdate(true);
            AutoShowDistanceToAntagonistIfRequired();
            if (!IsCrownGenerationCalculating)
            {
                UpdatePartVisibilities();
                LoadInstantAnatomicToothMorphing().Forget("CrownGenLoadInstantAnatomicToothMorphing_ResultReceived");
            }
            
            // The status update above can auto-select another part info for the current entry, so
            // the new result's selection is applied again and copied to the panel when that entry
            // is shown.
            if (wannaSwitchToNewCloudResult && toothPartInfo != null)
            {
                //switch view to new result
                result.CurrentToothPartInfo = toothPartInfo;
                //switch UI to the new current result if requested
                if (CurrentResultTooth == result)
                {
                    CurrentToothPartInfo = toothPartInfo;
                }
            }
        }
        private void AddCrownGenerationResult(CrownGenerationResultsForToothViewModel result)
        {
            if (result == null)
            {
                return;
            }
            // Entries are ordered by Tooth.TOOTH_NUMBER_TO_EXTENDED: the new entry goes before the
            // first entry with a larger extended number, e.g. adding 15 to entries 14 and 16
            // inserts it before 16.
            CrownGenerationResultsForToothViewModel existingNextPosResult = CrownGenerationResults.Where(
                (resultVM) => Tooth.TOOTH_NUMBER_TO_EXTENDED(resultVM.ToothNumber) > Tooth.TOOTH_NUMBER_TO_EXTENDED((result.ToothNumber))).FirstOrDefault();
            int index = 0;
            if (existingNextPosResult == null)
            {
                // With no larger entry, the item goes at the end, or just before the last item
                // when an all-teeth entry exists, since that entry is appended with Add and sits
                // last.
                index = CrownGenerationResultsComboBoxItems.Any(x => x is CrownGenerationResultsForAllTooth) ? CrownGenerationResultsComboBoxItems.Count - 1 : CrownGenerationResultsComboBoxItems.Count;
            }
            else
            {
                index = CrownGenerationResultsComboBoxItems.IndexOf(existingNextPosResult);
            }
            CrownGenerationResultsComboBoxItems.Insert(index, result);
            // An entry is auto-selected only when nothing is selected yet.
            if (CurrentResultTooth == null && CrownGenerationResults.Contains(result))
            {
                CurrentResultTooth = result;
            }
            // As soon as there are at least two items and no all-teeth entry, that entry is
            // appended; a setting decides whether the view switches to it at once.
            if (CrownGenerationResultsComboBoxItems.Count > 1 && !CrownGenerationResultsComboBoxItems.OfType<CrownGenerationResultsForAllTooth>().Any())
            {
                CrownGenerationResultsComboBoxItems.Add(MyResultForAllTeeth);
                if (DentalData.Config.ApplicationSettings.CloudBackendCrownGenerationSwitchToMyResultForAllTeethWhenItGetsAvailable)
                {
                    CurrentResultTooth = MyResultForAllTeeth;
                }
            }
            else if (CurrentResultTooth == MyResultForAllTeeth)
            {//to show bridge and sphere!
                UpdatePartVisibilitiesAndZoomToScene();
            }
            // The all-teeth label is refreshed after every insertion.
            RaisePropertyChanged(nameof(AllTeethDisplayString));
        }
        private void UseCurrentSelectedAlternativeToothModelsAsTooth(bool triggerLoadInstantAnatomicToothMorphingIfRequired)
        {//#WARNING: aftter this operation: FDI ToothPlacement is not anymore in sync with PartCrown
            // Alternative tooth models are adopted without the normal prompt; the morphing load
            // starts only if at least one was adopted, no calculation is running and the caller
            // asked for it.
            var result = AskToUseThisToothModelAlternativeIfRequired(false, true);
            if (result != null && result.Count > 0 && !IsCrownGenerationCalculating && triggerLoadInstantAnatomicToothMorphingIfRequired)
            {
                LoadInstantAnatomicToothMorphing().Forget("CrownGenLoadInstantAnatomicToothMorphing_UseCurrentSelectedAlternativeToothModelsAsTooth");
            }
        }
        #endregion
    }
}
