/*
 * Lets the user register movable tooth parts onto other parts of the same tooth, and accept or
 * cancel the current virtual setup step. The register-to-mesh handler checks the current step,
 * collects movable tooth parts and picks a target for each one, either by asking the user or by
 * reusing an earlier "do it for all" choice. It then computes registration matrices off the UI
 * thread and applies them. AcceptStep hands off to AddStepFromFiposGenerator, which prepares the
 * jaw's parts and uploads restorative feedback through the Fipos generator. CancelAddStep cancels
 * that generator first, then resets segmented teeth, undoes the processor action and cleans up.
 */
using DentalProcessors;
using DentalProcessorControls.Ortho;
using DentalData;
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalData.Config;
using System.Threading;
using DentalServices;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;


namespace DentalProcessorControls.Ortho
{
    internal partial class OrthoVirtualSetupViewModel : DentalHelperLib.ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        #region Event handlers
        #region Buttons

        /// <summary>
        /// This is an async void event handler, so nothing outside sees its exceptions; the
        /// registration phase catches them itself. Every early return below leaves all tooth
        /// matrices unchanged.
        /// </summary>
        private async void _processor_RegisterToMesh(object sender, EventArgs e)
        {
            // A current step is required, it must not be the initial setup, and at least one
            // intermediate step must exist. A null IsInitialSetup counts as false.
            if (_currentStep == null || _currentStep.IsInitialSetup.GetValueOrDefault(false) || IntermediateSteps.Count == 0)
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredNotfication", Title, MessageBoxImage.Error);
                return;
            }

            // A null IsReadOnly counts as writable.
            if (_currentStep.IsReadOnly.GetValueOrDefault(false))
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredForReadOnlyNotfication", Title, MessageBoxImage.Error);
                return;
            }

            //Build movable tooth parts prepared for registration
            List<ToothPart> movableTeethToRegister;
            // With no selection, all modifiable parts are filtered down to movable teeth. The
            // confirmation dialog only appears when more than one tooth would be registered.
            if (_selectedObjects == null || _selectedObjects.Count == 0)
            {
                movableTeethToRegister = m_processor.GetAllPartsToModify(true).Where(tp => tp.PartType == ToothPartType.ORTHO_MOVABLE_TOOTH).ToList();
                if (movableTeethToRegister.Count > 1 &&
                    SolverenMessageBox.Show(ConfigBase.Translation["OrthoRegisterToMeshButtonAllQuestion"], Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    //user doesn't want to register all movable teeth, bail out.
                    return;
                }
            }
            else
            {
                // Selected objects that are not movable teeth are dropped. An empty result reaches
                // the "no movable parts found" message further down.
                movableTeethToRegister = _selectedObjects.Where(tp => tp.PartType == ToothPartType.ORTHO_MOVABLE_TOOTH).ToList();
            }
            // Sorting along the jaw sets the order of the user prompts, so a "do it for all"
            // choice made on one tooth is reused for the teeth that follow it.
            ToothSorter.SortTeethAlongJaw(movableTeethToRegister);

            //for all movable teeth selected, check if a valid target plan has been chosen and/or ask user for target part 
            var objsToMoveWithTargets = new Dictionary<ToothPart, ToothPart>();
            // Set once the user answers the dialog checkbox. From then on, targets for later teeth
            // are looked up from the targets already chosen before the user is asked again.
            bool isDoItForAllModeActive = false ;
            foreach (ToothPart part in movableTeethToRegister)
            {
                Tooth tooth = part.Tooth;
                OrthoMoveableToothMode mode = DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(tooth);
                // Modes below Auto count as not movable. Mode False lets the user change the tooth
                // to movable; any other such mode is reported as an error and the tooth is
                // skipped.
                if (mode < OrthoMoveableToothMode.Auto)
                {
                    if (DataManager.HasOrthoToothBeenMoved(part) == true)
                    {
                        if (ApplicationSettings.OrthoVirtualToothSetupShowMovedTeethNotificationsIfMismatchToParameter)
                        {
                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("OrthoToothHasBeenMovedButDefinedAsNonMovableWarning", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Warning);
                        }
                        ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMovedButDefinedAsNonMovableWarning(Tooth={tooth.ToothNumber})");
                    }

                    //tooth is defined as not movable
                    if (mode == OrthoMoveableToothMode.False)
                    {
                        //ask user if this is to be changed
                        var userResult = SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableAskToMakeMovable", tooth.ToothNumberForDisplay), Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
                        // Cancel aborts the whole command. No skips only this tooth. Yes stores
                        // OrthoMoveableToothMode.True on the tooth parameters and continues with
                        // target selection.
                        if (userResult == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        else if (userResult != MessageBoxResult.Yes)
                        {
                            continue;
                        }
                        ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMarkedByUserAsMovable(Tooth={tooth.ToothNumber})");
                        tooth.SetConstructionParamAsEnum(ConstructionParam.OrthoMoveableTooth, OrthoMoveableToothMode.True);
                    }
                    else
                    {
                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableError", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Error);
                        continue;
                    }
                }

                //tooth part === movable tooth, prepare list of teeth/gingiva and ask user for target part
                List<ToothPart> teeth = tooth.Parts;
                // The movable part itself is removed so it cannot be offered as its own target.
                // The indices of teeth match the dialog option indices used below.
                teeth.Remove(part);

                //check if "do it for all" has been chosen by user and a valid registration target can be found  
                bool valueFound = false;
                if (isDoItForAllModeActive)
                {
                    // Each target already chosen is used as a pattern. This tooth is searched for
                    // a part of the same PartType as that target.
                    foreach (var setSourceToTarget in objsToMoveWithTargets.Keys)
                    {
                        var target = objsToMoveWithTargets[setSourceToTarget];
                        if (target != null && target != part)
                        {
                            List<ToothPart> toothParts = tooth.GetAllPartsByType(target.PartType);
                            if (toothParts != null && toothParts.Count > 0)
                            {
                                // A single part of that type is taken directly. With several, an
                                // exact match on Name and FileName is tried first, then a match on
                                // Name alone, and each match is accepted only if it is unique.
                                ToothPart candidate = toothParts[0];
                                if (toothParts.Count > 1)
                                {
                                    candidate = null;
                                    int matchCount = 0;

                                    //try to find first part with exaclty same unique name
                                    foreach (ToothPart toothPart in toothParts)
                                    {
                                        if (toothPart.Name == target.Name && toothPart.FileName == target.FileName)
                                        {
                                            candidate = toothPart;
                                            ++matchCount;
                                        }
                                    }

                                    //if not successful, try to find first with same part name
                                    if (matchCount > 1)
                                    {
                                        candidate = null;
                                    }

                                    if (candidate == null)
                                    {
                                        matchCount = 0;
                                        foreach (var toothPart in toothParts)
                                        {
                                            if (toothPart.Name == target.Name)
                                            {
                                                candidate = toothPart;
                                                ++matchCount;
                                            }
                                        }

                                        // Example: the target is "Gingiva" and two parts named
                                        // "Gingiva" have other file names. The name search also
                                        // counts 2, so no candidate comes from this stored target.
                                        if (matchCount > 1)
                                        {
                                            candidate = null;
                                        }
                                    }
                                }

                                // The first stored target that yields a candidate wins, and the
                                // remaining stored targets are not examined.
                                if (candidate != null)
                                {
                                    objsToMoveWithTargets[part] = candidate;
                                    valueFound = true;
                                    break;
                                }
                            }
                        }
                    }

                    // If no stored target resolves, control falls through to the dialog, even in
                    // "do it for all" mode.
                    if (valueFound)
                    {
                        continue; //success, proceed to next movable tooth part
                    }
                }

                //ask user for registration target
                MultiMessageBox.AdditionalOptions opts = new MultiMessageBox.AdditionalOptions();
                // The options are the part names in teeth order, with Cancel appended at index
                // teeth.Count.
                List<string> teethOptions = new List<string>();
                foreach (var toothPart in teeth)
                {
                    teethOptions.Add(toothPart.Name);
                }
                teethOptions.Add(ConfigBase.Translation["Cancel"]);
                opts.DoItForAllCheckBoxDisplayStringOrNulForDefault = ConfigBase.Translation["OrthoRegisterToMeshButtonSelectTargetForToothSamePartTypeForAll"];
                opts.DoItForAllCheckBox = true;
                int selected = MultiMessageBox.Show(ConfigBase.Translation["OrthoRegisterToMeshButton"], ConfigBase.Translation.StringFormat("OrthoRegisterToMeshButtonSelectTargetForTooth", tooth.ToothNumberForDisplay), _cadWindow, teethOptions, MessageBoxImage.Question, opts);
                // Example: three candidate parts give options 0 to 2, and Cancel is 3. Choosing 3,
                // or getting a negative result, aborts the whole command and discards every target
                // chosen so far.
                if (selected < 0 || selected >= teeth.Count)
                {
                    return; //cancelled, bail out
                }
                // Any non-null checkbox result turns the mode on; the value itself is not
                // inspected.
                if (opts.DoItForAllCheckBoxResult.HasValue)
                {
                    isDoItForAllModeActive = true;
                }
                objsToMoveWithTargets[part] = teeth[selected];
            }

            //any movable teeth with valid registration to target found ?
            if (objsToMoveWithTargets.Count == 0)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["OrthoRegisterToMeshButtonNoMovablePartsFound"], Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //start the registration jobs        
            try
            {
                // Despite the name, this holds each part's pair of registration error and matrix.
                // The lock is needed because the action may run concurrently under
                // Parallel.ForEach.
                var registrationResultErrors = new Dictionary<ToothPart, KeyValuePair<double, Matrix4>>();
                var wd = this.AsyncAwaitHelper.WatchDog;
                // The watchdog is checked before each registration so a cancel stops the remaining
                // parts. The action only computes a matrix; it is applied after the await, back in
                // this method.
                Action<ToothPart> registrationAction = (toothPart) =>
                  {
                      if (wd.CancelNow)
                      {
                          throw new UserBreakException();
                      }
                      var result = toothPart.PossibleRegisterMoveTargetMatrix(objsToMoveWithTargets[toothPart]);
                      lock (registrationResultErrors)
                      {
                          registrationResultErrors[toothPart] = result;
                      }
                  };
                await this.AsyncAwaitHelper.callFuncAsync( () =>
                    {
                        var partsWithTargets = objsToMoveWithTargets.Keys.ToList();
                        // Parallel execution is used only for more than two parts; one or two
                        // parts run sequentially.
                        if (partsWithTargets.Count > 2)
                        {
                            System.Threading.Tasks.Parallel.ForEach(partsWithTargets, registrationAction);
                        }
                        else
                        {
                            foreach (var part in partsWithTargets)
                            {
                                registrationAction(part);
                            }
                        }
                    });

                // Checked after the await so that a cancel requested during registration applies
                // none of the computed matrices.
                if(wd.CancellationPending)
                {
                    throw new UserBreakException();
                }

                //in case of error show a warning to the user
                foreach (var toothPart in registrationResultErrors.Keys)
                {
                    var result = registrationResultErrors[toothPart];
                    double error = result.Key;
                    Matrix4 matrix = result.Value;

                    var tooth = toothPart.Tooth;
                    // A NaN error or a zero matrix marks a failed registration. That tooth keeps
                    // its transform, and repeated warnings update one consolidated notification.
                    if (Double.IsNaN(error) || matrix.isZero)
                    {
                        SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("OrthoRegisterToMeshFailedForTooth", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Warning, "OrthoRegisterToMeshFailedForToothWarning", SolverenNotification.ConsolidationMode.UpdateLastMessage);
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent($"OrthoRegisterToMeshAppliedForTooth(ToothNumber={tooth.ToothNumber}, TargetPart=\"{objsToMoveWithTargets[toothPart].Name}\", RegistrationError={Math.Round(error, 3)})");
                        // The registration matrix is multiplied onto the right of the current
                        // world matrix, so it is applied in the part's existing frame; reversing
                        // the operands would change the result.
                        toothPart.MatrixToWorld *= matrix;
                        SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("OrthoRegisterToMeshAppliedForTooth", tooth.ToothNumberForDisplay), Title, MessageBoxImage.Information, "OrthoRegisterToMeshAppliedForToothInformation", SolverenNotification.ConsolidationMode.UpdateLastMessage);
                    }
                }
                // The scene is redrawn once, after all matrices have been applied.
                GetScene().EnforceDrawNow();
            }
            catch (UserBreakException) { }
            catch (Exception ex)
            {
                // A user break is swallowed silently. Any other failure is wrapped with a context
                // message and passed to error reporting.
                ErrorReporting.HandleException(new Exception("OrthoRegisterToMeshButton crash", ex), false);
            }
        }

        /// <summary>
        /// Order matters: the generator is cancelled before the transforms are reset and the undo
        /// runs. The method always returns true once it completes.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CancelAddStep()
        {
            await CancelAddStepFromFiposGenerator();
            foreach (var step in GetSegmentedTeethInJaw(true).Union(GetSegmentedTeethInJaw(false)))
            {
                // Setting Identity drops any movement or registration applied to the segmented
                // teeth for both flag values.
                step.MatrixToWorld = Matrix4.Identity;
            }
            using(var hg = new HourGlassHolder())
            {
                this.m_processor.UndoAction();
            }

            CleanUp();
            return true;
        }

        private async System.Threading.Tasks.Task AcceptStep()
        {
            await this.AddStepFromFiposGenerator();
        }

        private async System.Threading.Tasks.Task<bool> AddStepFromFiposGenerator(bool isAutomaticallyTriggered = false)
        {
            // An empty case number is sent when there is no current step or it has no
            // FiPosRequestId.
            var currCaseNo = _currentStep?.FiPosRequestId ?? string.Empty;
            var jaw = GetJaw();
            var planOpts = jaw.TreatmentPlanOptions;
            if (planOpts != null)
            {
                // Ortho plans are forced into the interactive session, but only when the jaw has
                // plan options. A null flag counts as false.
                if (!(planOpts.InteractiveSessionIncludeOrthoPlans ?? false))
                {
                    planOpts.InteractiveSessionIncludeOrthoPlans = true;
                }
            }
            var serviceReason = new ServiceRequestReason($"{nameof(OrthoVirtualSetupProcessor)}.{nameof(OrthoVirtualSetupProcessor.SubmitRestoratives)}");
            // An automatic trigger is marked in the service reason by an ".Automatic" suffix.
            if (isAutomaticallyTriggered)
            {
                serviceReason = new ServiceRequestReason($"{nameof(OrthoVirtualSetupProcessor)}.{nameof(OrthoVirtualSetupProcessor.SubmitRestoratives)}.Automatic");
            }

            List<ToothPart> partsToMove;
            // With NONE, partsToMove stays null. RESTORATIVE takes the scene provider's
            // prioritized parts, and any other type set goes through GetTeethToSendAsRestoratives.
            if (_toothPartTypesToSendAsRestoratives != ToothPartType.NONE)
            {
                if (_toothPartTypesToSendAsRestoratives == ToothPartType.RESTORATIVE)
                {
                    partsToMove = _sceneElementProvider.GetPrioritizedToothParts(jaw);
                }
                else
                {
                    partsToMove = GetTeethToSendAsRestoratives(_toothPartTypesToSendAsRestoratives).ToList();
                }
            }
            else
            {
                partsToMove = null;
            }

            List<ViewerObject> objList = (partsToMove != null) ? partsToMove.ToList<ViewerObject>() : null;
            // The backup object lives through sanitization and upload and is disposed when the
            // method returns or throws. It receives null when no parts are sent.
            using (new FeatureLabelBackupList(objList))

            {
                if (partsToMove != null)
                {
                    // Gingiva and segmented part assignment runs only when there are parts. Axis
                    // estimation below runs even when partsToMove is null.
                    _sanitizationService.EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(jaw, partsToMove);
                }
                _sanitizationService.EstimateAxesIfNotSet(jaw, partsToMove);
                var wd = this.AsyncAwaitHelper.WatchDog;
                var _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                // The source is stored in a field so that other members can reach the running
                // upload. The same source is also passed to AddExternalTaskAndAwait.
                this._FiposGeneratorCancellationTokenSource = _cancellationTokenSource;
                var cancellationToken = this._FiposGeneratorCancellationTokenSource.Token;
                this.AsyncAwaitHelper.AsyncSettings.EnableCancel = true;
                // Reset in the finally block, so the button swap is undone even if the upload
                // throws.
                this.CancelButtonsShouldBeSwapped = true;

                var gen = this.FiposGenerator.Value;
                bool result;
                try
                {
                    var t = gen.UploadRestorativeFeedBackAsync(jaw, partsToMove, currCaseNo, wd, false, cancellationToken, serviceReason);
                    var final = await this.AsyncAwaitHelper.AddExternalTaskAndAwait(t, true, _FiposGeneratorCancellationTokenSource, wd);
                    // Item1 holds the upload's boolean outcome, which is returned after the accept
                    // button state is refreshed.
                    result = final.Item1;
                }
                finally
                {
                    this.CancelButtonsShouldBeSwapped = false;
                }

                // This is skipped when the upload throws, because the exception leaves the method
                // after the finally block.
                UpdateAcceptButtonState();
                return result;

            }
        }
        #endregion
        #endregion
    }
}
