/*
 * Runs the interactive multi-tooth segmentation step. PrepareControlAction sets it up: it picks
 * the jaw, hides every part except the current jaw's input and segmented teeth, and wires the
 * scene and tooth-button handlers. It also selects a first tooth, sets the copy-as-library
 * checkbox, the frontal axis arrow and the bottom-generation sliders, and decides whether auto
 * detection starts on its own. SegmentToothAtLocationAsync runs the auto segmentation for the
 * current tooth in the background and then checks plausibility and extracts the tooth. It keeps
 * the shared lists _teethUnplausible, _teethMarked, _teeth2Mark and _teethDefinedAsMissing and the
 * tooth buttons' color keys in step with the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;
using Welnodor.WebPortalClient;
using GalaSoft.MvvmLight.Messaging;
using DentalData.Config;


namespace DentalProcessorControls
{
    /// <summary>
    /// This class implements the gui for the multi tooth segmentation process
    /// </summary>
    public partial class MultiToothSegmentationProcessorControl : IProcessorControl
    {
        #region prepare and reject



        /// <summary>
        /// Segments the current tooth at the given location. If the segmentation is plausible,
        /// the tooth is extracted and marked as segmented, otherwise it is marked as unplausible.
        /// </summary>
        /// <param name="location">the location used for the segmentation</param>
        /// <param name="wasUserMouseClickOnMeshEvent">true if the segmentation was triggered by a mouse click of the user on the mesh</param>
        /// <param name="meshSegmentationTriggeredFromCorrectionTab">true if the segmentation was triggered from the correction tab</param>
        /// <param name="forceGoToNextToothIfPossible">true if the next tooth should be selected afterwards</param>
        /// <returns></returns>
        protected async Task SegmentToothAtLocationAsync(Vec3 location, bool? wasUserMouseClickOnMeshEvent, bool meshSegmentationTriggeredFromCorrectionTab, bool? forceGoToNextToothIfPossible)
        {
            // Any running background tasks are cancelled before a new segmentation starts, so this
            // run does not overlap an earlier one.
            await this.CancelBackgroundTasks();
            if (CurrentTooth == null)
            {
                // With no current tooth, the auto-select form SelectNextTooth(true, null) is
                // tried; if that still leaves no current tooth, the method returns without
                // touching any state.
                SelectNextTooth(true,null);

                if (CurrentTooth == null)
                {
                    return;
                }
            }

            SwitchToTexture();

            // The tooth is captured now because CurrentTooth can change while the segmentation is
            // awaited; results are applied further down only if this same tooth is still current.
            Tooth tempCurrentToothWhenButtonWasPressed = CurrentTooth;
            // The settings backup is disposed in the finally block, so this happens on every exit
            // path, including the early return after a failed segmentation and any exception.
            IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup processorSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(this._processor);
            try
            {
                using (AutoUpdateIsBusyToUI autoUpdate = new AutoUpdateIsBusyToUI(this))
                {
                    // While the segmentation runs, btnAutosegmentAll is set as the control
                    // replaced by a helper control, and cancelling is enabled, also on accept.
                    this.ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = this.btnAutosegmentAll;
                    this.ProcessorAsyncSettings.EnableCancel = true;
                    this.ProcessorAsyncSettings.EnableCancelOnAccept = true;
                    // AutoSegmentation runs through AsyncAwaitHelper with the captured tooth, not
                    // CurrentTooth. The task is stored in AutoSegmentationTask before it is
                    // awaited.
                    Task<bool> ServerTask = base.AsyncAwaitHelper.callFuncAsync<bool>(() =>
                    {
                        return AutoSegmentation(tempCurrentToothWhenButtonWasPressed, location);
                    });
                    this.AutoSegmentationTask = ServerTask;
                    bool success = await ServerTask;

                    // If the processor is gone or the user switched teeth during the await, the
                    // result is dropped: no list, color or notification changes, and
                    // UpdateAcceptEnabled is not called.
                    if (this.Processor != null && this.CurrentTooth == tempCurrentToothWhenButtonWasPressed)
                    {
                        if (!success)
                        {
                            // A failed segmentation shows the translated error and returns; the
                            // tooth's list membership and color stay as they were.
                            ShowErrorAndSwitchToAdvancedTabWithCorrection("MultiToothSegmentation.AutoSegmentationFailed", "MultiToothSegmentation.AutoSegmentationFailed.Title");
                            return;
                        }
                        bool segmentationIsPlausible = true;
                        bool toothExtracted = false;
                        // The plausibility check runs only when the call did not come from a mouse
                        // click on the mesh. Null counts as false, so null or false is checked and
                        // true skips the check.
                        if (!wasUserMouseClickOnMeshEvent.GetValueOrDefault(false) && !_processor.SegmentationPlausabilityCheck(tempCurrentToothWhenButtonWasPressed, false))
                        {
                            segmentationIsPlausible = false;
                        }
                        else
                        {
                            // A tooth that passes is taken out of the unplausible set. It is
                            // extracted only when no unplausible teeth remain or a mesh click
                            // forced it. Example: two teeth were unplausible and this one now
                            // passes, so Count is 1 and, without a click, nothing is extracted and
                            // neither branch below runs.
                            _teethUnplausible.Remove(tempCurrentToothWhenButtonWasPressed);
                            toothExtracted = _teethUnplausible.Count == 0 || wasUserMouseClickOnMeshEvent.GetValueOrDefault(false);
                            if (toothExtracted)
                            {
                                // BeginExtractSegmentedTooth returns the extracted part; a null
                                // result leaves toothExtracted false, so the tooth is not moved to
                                // the marked list.
                                ToothPart outp = await BeginExtractSegmentedTooth(tempCurrentToothWhenButtonWasPressed, true, wasUserMouseClickOnMeshEvent, meshSegmentationTriggeredFromCorrectionTab);
                                toothExtracted = outp != null;
                            }
                        }
                        if (!segmentationIsPlausible)
                        {
                            // The tooth is recorded as unplausible, its button gets the
                            // UnplausibleSegmentationDescription color key, and a warning with the
                            // tooth's display number is shown.
                            _teethUnplausible.Add(tempCurrentToothWhenButtonWasPressed);
                            tsc[tempCurrentToothWhenButtonWasPressed.ToothNumber.ToString()].ColorKey = UnplausibleSegmentationDescription;
                            SolverenNotification.Show(string.Format(ConfigBase.Translation["MultiToothSegmentation.UnplausibleSegmentationWarning"], tempCurrentToothWhenButtonWasPressed.ToothNumberForDisplay)
                                                                      ,Title,MessageBoxImage.Warning);
                        }
                        else if (toothExtracted)
                        {
                            // The Contains check keeps the same tooth from being added to
                            // _teethMarked twice when it is segmented again.
                            if (!this._teethMarked.Contains(tempCurrentToothWhenButtonWasPressed)) 
                                this._teethMarked.Add(tempCurrentToothWhenButtonWasPressed);

                            // A successfully extracted tooth leaves the to-mark list and, if
                            // present, the missing list.
                            _teeth2Mark.Remove(tempCurrentToothWhenButtonWasPressed);


                            if (_teethDefinedAsMissing.Contains(tempCurrentToothWhenButtonWasPressed)) _teethDefinedAsMissing.Remove(tempCurrentToothWhenButtonWasPressed);

                            // FixReconstructionTypeIfRequiredForToothToSegment is called for the
                            // segmented tooth with false as its second argument.
                            FixReconstructionTypeIfRequiredForToothToSegment(tempCurrentToothWhenButtonWasPressed, false);

                            // When asked to advance, SelectNextTooth is first called with false
                            // and the segmented tooth; only if that returns false is the
                            // auto-select form (true, null) tried.
                            if (forceGoToNextToothIfPossible.GetValueOrDefault(false))
                            {
                                if (!SelectNextTooth(false, tempCurrentToothWhenButtonWasPressed))
                                {
                                    SelectNextTooth(true,null);//autoselect
                                }                                    
                            }
                            // If the segmented tooth is still current after the selection step,
                            // its button is given the current-tooth color key so it stays
                            // highlighted as selected.
                            if (CurrentTooth != null && CurrentTooth == tempCurrentToothWhenButtonWasPressed)
                            {
                                tsc[CurrentTooth.ToothNumber.ToString()].ColorKey = CurrentToothDescription;
                            }
                           
                        }
                        // Accept availability is recomputed after every outcome on the
                        // still-current tooth, including the plausible-but-not-extracted case.
                        UpdateAcceptEnabled();
                    }
                }                    
            }
            finally
            {
                (processorSettingsBackup as IDisposable).Dispose();
            }                
        }

       


        /// <summary>
        /// This methods is called if the segmentation process should start
        /// The purpose is to prepare the rendering, the interactions with the user
        /// and such things
        /// </summary>
        protected override async Task PrepareControlAction(Action<object> onOK, Action<object> onAbort)
        {


            // The jaw is chosen only if none was defined before: upper when there is at least one
            // applicable upper tooth. For example, with 0 applicable upper teeth it becomes the
            // lower jaw.
            if (!this._processor.IsWorksOnUpperJawAlreadyDefined)
            {
              this._processor.WorksOnUpperJaw = this._processor.ApplicableTeethUpper.Count > 0; // if there are no upper teeth, the processor works on lower jaw
            }

            this.StatisticsLogUsage("Start");
            this.StatisticsLogUsage(this._processor.WorksOnUpperJaw ? "UpperJaw" : "LowerJaw");


            // The lock is created only once; the null check keeps a repeated prepare from creating
            // a second lock.
            if (ApplicationSettings.MultiToothSegmentationDisableSollaDor)
            {
                if (this._SollaDorTemporaryDisabledLock == null)
                {
                    this._SollaDorTemporaryDisabledLock = new RenderEffectProvider.SollaDorTemporaryDisabledLock(this.GetJaw(), this.GetScene()); 
                }
            }


            // The processor's current gingiva-on-finalize flag is saved in
            // GenerateGingivaAfterSegmentationOnFinalizeActionLast before the processor is reset
            // to its default value.
            this.GenerateGingivaAfterSegmentationOnFinalizeActionLast = this._processor.GenerateGingivaAfterSegmentationOnFinalizeAction;
            this._processor.GenerateGingivaAfterSegmentationOnFinalizeAction = this._processor.GenerateGingivaAfterSegmentationOnFinalizeActionDefaultValue;

            // Visibility, transparency and mouse-collider flags are saved here, before the loops
            // below hide and change parts.
            this._processor.AddPossiblyApplicableToothForInputParts(true);
            this.SaveVisibilityFlags();
            this.SaveTransparencyAndMouseColliderFlag();
            this.MarkCurrentApplicableExistingSegmentedTeethAsExistingInScan();

            // The outer hourglass covers the await on the UI side; the work run by callFuncAsync
            // has its own hourglass. CancelButtonUsesAsyncAwait is set before that work starts.
            using (HourGlassHolder h = new HourGlassHolder())// flickert nicht , kostet aber kraft
            {
                base.ProcessorAsyncSettings.CancelButtonUsesAsyncAwait = true;
                await base.AsyncAwaitHelper.callFuncAsync(() =>
                {
                    using (new HourGlassHolder())// flickert nicht , kostet aber kraft
                    {
                    // make all applicable teeth visible again because they may not been made visible 
                    // if the segmentation has been rejected
                        this._processor.PrepareAction();
                        // After PrepareAction, each applicable tooth's correction is restored with
                        // true.
                        foreach (var tooth in this._processor.ApplicableTeeth)
                        {
                            this._processor.RestoreCorrection(tooth, true);
                        }
                    }
                });
            }



            this._scene = base.GetScene();
            // Removing the handler before adding it leaves exactly one subscription from this
            // control, even if prepare runs more than once on the same scene.
            this._scene.OnMouseDownObject -= _scene_OnMouseDownObject; // we want only one event (for what we have?)           
            this._scene.OnMouseDownObject += _scene_OnMouseDownObject; // ... but at least one!

            this.tsc.ToothClicked += OnToothClickedByUser;

            // The jaw is shown and the tooth selection control configured for it before the first
            // tooth is auto-selected.
            this.ShowJaw(this._processor.WorksOnUpperJaw);
            this.ConfigureToothSelectionControl(this._processor.WorksOnUpperJaw); // configure the buttons with the teeth

            this.SelectNextTooth(true, null); // select a tooth


            // now iterate over all teeth that are relevant for this object and show them again
            List<Tooth> currentTeeth = this._processor.WorksOnUpperJaw ? this._processor.ApplicableTeethUpper : this._processor.ApplicableTeethLower;
            // Every part of the jaw is hidden, with its visibility flag saved first. Then only the
            // input part and the segmented part of each applicable tooth of the current jaw are
            // shown, opaque and always mouse-colliding.
            List<ToothPart> allPresentParts = base.GetJaw().AllParts;
            //hide all
            foreach (ToothPart allPart in allPresentParts)
            {

                base.SaveVisibilityFlag(allPart);
                allPart.Visible = false;
            }

            foreach (Tooth tooth in currentTeeth)
            {
                ToothPart t2 = this._processor.GetPartForInput(tooth);
                if (t2 != null)
                {
                    t2.Visible = true;
                    t2.Opacity = 1;
                    t2.IsMouseCollider = MouseColliderState.Always;
                }
                // For a tooth that already has a segmented part of the type the processor reports,
                // the occlusal axis correction is created and the tooth number shown. Its margin
                // drawing interface is also made visible if it already exists and is not disposed.
                ToothPart t3 = tooth[this._processor.GetSegmentedToothPartType(tooth)];
                if (t3 != null)
                {
                    t3.Visible = true;
                    t3.Opacity = 1;
                    t3.IsMouseCollider = MouseColliderState.Always;
                    this.CreateOcclusalAxisCorrection(tooth, true);
                    var segmentedMarginDrawingInterface = this._processor.GetSegmentedMarginDrawingInterfaceIfAlreadyCreated(tooth);
                    if (segmentedMarginDrawingInterface != null)
                    {
                        if (!segmentedMarginDrawingInterface.IsDisposedViewerObject)
                            segmentedMarginDrawingInterface.Visible = true;
                    }

                    ShowToothNumber(tooth);
                }
            }

           

            // This is the default for offering the copy checkbox. It holds when the setting allows
            // copying, the processor is one of the three listed kinds, and at least one applicable
            // tooth has a reconstruction type in TeethWithReconstructions.
            bool any_teeth_with_reconstructions = ApplicationSettings.MultiToothSegmentationAllowCopyInWizard
                && (this._processor is SmileDesignMultiToothSegmentationProcessor || this._processor is OrthoToothSegmentationProcessor || this._processor is BiteSplintMultiToothSegmentationProcessor)
                && this._processor.ApplicableTeeth.Any(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
            // An explicit MultiToothSegmentationAllowCopyInWizard value overrides that default;
            // only null falls back to it.
            if (this.MultiToothSegmentationAllowCopyInWizard.GetValueOrDefault(any_teeth_with_reconstructions))
            {
                // The checkbox value starts from the setting; null means it is derived from the
                // per-tooth parameters below.
                bool? do_copy_teeth = ApplicationSettings.MultiToothSegmentationAllowCopyInWizardEnabledByDefault;
                bool copy_bite_splints_or_skip_all = false;
                bool copy_temporaries_or_skip_all = false;

               
                if(!do_copy_teeth.HasValue)// copy preferences from data
                {
                    foreach (Tooth t in this._processor.ApplicableTeeth)
                    {
                        // Only teeth with a reconstruction type other than NoReconstruction and
                        // Veneer are considered. Each one's mode parameter is read with 0 as its
                        // default.
                        if (ReconstructionTypeCollection.TeethWithReconstructions.Minus(ReconstructionType.NoReconstruction).Minus(ReconstructionType.Veneer).Contains(t.ReconstructionType))
                        {
                            CopyInWizardModeInMultiToothSegmentation copyInWizardModeInMultiToothSegmentation = t.GetConstructionParamAsEnum<CopyInWizardModeInMultiToothSegmentation>(ConstructionParam.CopyInWizardModeInMultiToothSegmentation, 0);
                            // AskNewCheckOff sets the off flag for any tooth, and
                            // AskNewCheckOffForSplints only for bite splint types. AskNewCheckOn,
                            // or AskNewCheckOnForSplints on a bite splint, sets the on flag.
                            // Otherwise the on flag is set when CopyInWizardMode is Copy or
                            // ModifyWithMask.
                            if (copyInWizardModeInMultiToothSegmentation == CopyInWizardModeInMultiToothSegmentation.AskNewCheckOff)
                            {
                                copy_bite_splints_or_skip_all = true;
                            }
                            else if (copyInWizardModeInMultiToothSegmentation == CopyInWizardModeInMultiToothSegmentation.AskNewCheckOffForSplints && ReconstructionTypeCollection.BiteSplints.Contains(t.ReconstructionType))
                            {
                                copy_bite_splints_or_skip_all = true;
                            }
                            else if(copyInWizardModeInMultiToothSegmentation == CopyInWizardModeInMultiToothSegmentation.AskNewCheckOn 
                                || (copyInWizardModeInMultiToothSegmentation == CopyInWizardModeInMultiToothSegmentation.AskNewCheckOnForSplints && ReconstructionTypeCollection.BiteSplints.Contains(t.ReconstructionType)))
                            {
                                copy_temporaries_or_skip_all = true;
                            }
                            else
                            {
                                CopyInWizardMode copyInWizardMode = t.GetConstructionParamAsEnum<CopyInWizardMode>(ConstructionParam.CopyInWizardMode, 0);
                                if (copyInWizardMode == CopyInWizardMode.Copy || copyInWizardMode == CopyInWizardMode.ModifyWithMask)
                                {
                                    copy_temporaries_or_skip_all = true;
                                }
                            }
                        }
                    }                      
                }
                // A processor list of teeth to generate restorative models for overrides both the
                // setting and the tooth data. A list with 0 entries unchecks the box, and any
                // entries check it.
                if (this._processor.GenerateRestorativeToothModelsAfterSegmentationOnFinalizeActionForTheseTeeth != null)
                {
                    do_copy_teeth = this._processor.GenerateRestorativeToothModelsAfterSegmentationOnFinalizeActionForTheseTeeth.Count > 0;
                }
                // A value that is still null is resolved from the two flags. Off only gives false,
                // on only gives true, and neither gives false. Off and on together stay null,
                // which leaves IsChecked null.
                if (!do_copy_teeth.HasValue)
                {
                    if (copy_bite_splints_or_skip_all)
                    {
                        if (!copy_temporaries_or_skip_all) do_copy_teeth = false;
                    }
                    else
                    {
                        if (copy_temporaries_or_skip_all)
                        {
                            do_copy_teeth = true;
                        }
                        else
                        {
                            do_copy_teeth = false;
                        }
                    }
                }
                this.cbUseSegmentedTeethAsLibraryModels.Visibility = Visibility.Visible;
                this.cbUseSegmentedTeethAsLibraryModels.IsChecked = do_copy_teeth;
            }
            else
            {
                // When copying is not offered, the checkbox is collapsed and its value cleared to
                // null.
                this.cbUseSegmentedTeethAsLibraryModels.Visibility = Visibility.Collapsed;
                this.cbUseSegmentedTeethAsLibraryModels.IsChecked = null;
            }

            if (ApplicationSettings.MultiToothSegmentationFrontalAxisVisualization)
            {
                this._frontalAxisEditInterface = new DirectionEditInterface((Viewer)base.GetScene());
                // The arrow is created with serialization off and editing disabled; editing is
                // enabled only when user correction is allowed below.
                this._frontalAxisEditInterface.SerializationDisabled = true;
                this._frontalAxisEditInterface.IsEnabled = false;

                // The arrow uses the jaw's nasal axis; a missing, NaN, infinite or zero axis falls
                // back to the Y axis.
                Vec3 direction = GetJaw().AxisNasal ?? Vec3.Zero;
                if (direction.isNaN_Or_Infinity || direction.isZeroVector)
                {
                    direction = Vec3.AxisY ;
                }
                
                // The oriented box around all input parts, aligned with the direction, places the
                // arrow at its center. The arrow is 5 longer than the box extent along that
                // direction: an extent of 50 gives a length of 55.
                OBox3 bbForDirection = new OBox3(this._processor.GetAllPartsForInput(true).ToList<ViewerObject>(), direction);
                
                this._frontalAxisEditInterface.Origin = bbForDirection.Center;
                this._frontalAxisEditInterface.Direction = direction;
                this._frontalAxisEditInterface.ArrowLength = (float)bbForDirection.AxisLengths[bbForDirection.GetAxisId(direction)] + 5f; // allow adjustments
                this._frontalAxisEditInterface.ArrowThickness = 0.4f;
                // Green marks a direction equal to the Y axis, which includes the fallback; any
                // other direction is drawn light green.
                if (direction.isAlmostEqual_SinglePrecision(Vec3.AxisY))
                {
                    this._frontalAxisEditInterface.ArrowColor = System.Drawing.Color.Green;
                    this._frontalAxisEditInterface.BallColor = System.Drawing.Color.Green;
                }
                else
                {
                    this._frontalAxisEditInterface.ArrowColor = System.Drawing.Color.LightGreen;
                    this._frontalAxisEditInterface.BallColor = System.Drawing.Color.LightGreen;
                }

                this._frontalAxisEditInterface.IsAddedToViewer = true;
                this._frontalAxisEditInterface.Visible = true;

                if (ApplicationSettings.MultiToothSegmentationFrontalAxisVisualizationAllowUserCorrection)
                {                   
                    // With user correction allowed, finished edits of the arrow are reported
                    // through EditActionFinishedEvent.
                    this._frontalAxisEditInterface.EditActionFinishedEvent += _frontalAxisEditInterface_EditActionFinishedEvent;
                    this._frontalAxisEditInterface.IsEnabled = true;
                }
            }
            if (ApplicationSettings.MultiToothSegmentationShowAdvancedBottomGenerationParameters)
            {
                var modifiedConstructionParameters = this._processor.GetModifiedConstructionParametersForBottomGeneration();
                if (modifiedConstructionParameters != null && modifiedConstructionParameters.Count > 0)
                {
                    // Each modified bottom-generation parameter gets its own slider, and the
                    // dictionary maps the slider back to its parameter. Sliders are inserted at
                    // positions 0, 1, 2 and so on, so they keep their order ahead of the panel's
                    // existing children.
                    this._ModifiedConstructionParametersForBottomGeneration = new Dictionary<ValueSlider, ConstructionParam>();
                    this.expAdvancedGenerationParameters.Visibility = Visibility.Visible;
                    this.panelAdvancedBottomGenerationParameters.Visibility = Visibility.Visible;
                    int cid = 0;
                 

                    foreach (var mp in modifiedConstructionParameters)
                    {
                        ValueSlider vs = new ValueSlider();
                        string animationFunctionDescription = "";

                        // try to get translation. if no translation is found, use the key as description

                        if (!ConfigBase.Translation.TryTranslate(mp.ToString(), ref animationFunctionDescription))
                        {
                            animationFunctionDescription = mp.ToString();
                            if (animationFunctionDescription.StartsWith("DuplicateDenture")) // remove the common prefix because this has no meaning here :(
                            {
                                animationFunctionDescription = animationFunctionDescription.Substring(16);// remove DuplicateDenture
                            }
                        }
                        // If the text is still blank, for example an empty translation or a name
                        // that was only the prefix, the full parameter name is used.
                        if(string.IsNullOrWhiteSpace(animationFunctionDescription))
                        {
                            animationFunctionDescription = mp.ToString();
                        }

                        vs.Description = animationFunctionDescription;
                        // A unit is shown only when a translation exists for the parameter name
                        // followed by ".Unit".
                        string animationFunctionDescriptionUnitKey = mp.ToString() + ".Unit";
                        string animationFunctionDescriptionUnit="";
                        if (ConfigBase.Translation.TryTranslate(animationFunctionDescriptionUnitKey, ref animationFunctionDescriptionUnit))
                        {
                            vs.Unit = animationFunctionDescriptionUnit;
                        }

                        this._ModifiedConstructionParametersForBottomGeneration[vs] = mp;
                        this.panelAdvancedBottomGenerationParameters.Children.Insert(cid++,vs);
                        // The slider is configured from the parameter with the current jaw's
                        // applicable teeth.
                        ConfigureValueSliderFromParam(currentTeeth,mp,vs,false);


                    }
                }
            }



            // Auto detection counts as available only when the setting allows it and the processor
            // confirms it, passing whether the RPC check monitor must be available on start.
            bool isPerformAutoDetectionAvailable = ApplicationSettings.MultiToothSegmentationPerformAutoDetectionAllowed && this._processor.IsPerformAutoDetectionAvailable(ApplicationSettings.CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPCCheckMonitorMustBeAvailableOnStart);
            // The button stays visible when the user could still be asked to enable the cloud
            // backend, even if detection is not available yet. Otherwise, unavailability hides the
            // button and switches the global setting off, which affects later checks of that
            // setting. In any other case the visibility is left unchanged.
            if (ApplicationSettings.MultiToothSegmentationPerformAutoDetectionAllowed
                        && ApplicationSettings.CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPC
                        && ApplicationSettings.CloudBackendAllowAskUserToEnable
                        && ApplicationSettings.MultiToothSegmentationAskToEnableCloudBackend
                        && !ApplicationSettings.CloudBackendForbidden
                        && !ApplicationSettings.CloudBackendEnabled)
            {
                this.btnAutosegmentAll.Visibility = Visibility.Visible;
            }
            else if (!isPerformAutoDetectionAvailable)
            {
                this.btnAutosegmentAll.Visibility = Visibility.Collapsed;
                ApplicationSettings.MultiToothSegmentationPerformAutoDetectionAllowed = false;
            }

            // Auto start needs availability, a visible button, the AutoStart setting and no marked
            // teeth yet.
            if (isPerformAutoDetectionAvailable && this.btnAutosegmentAll.Visibility == Visibility.Visible && ApplicationSettings.MultiToothSegmentationAutoStart // do it automatic when wizard starts; 
                && (this._teethMarked == null || this._teethMarked.Count == 0))
            {
                this.StatisticsLogUsage("AutoDetectionOnStart");
                this._processor.PerformAutoDetection_AllowImportScanInfoInNextCall = ApplicationSettings.MultiToothSegmentationAutoStartAllowUseScanInfo;
                // StartPerformAutoDetection is queued on the dispatcher at Background priority,
                // not called directly, so it runs on the UI thread after the rest of this method
                // has finished. The operation is kept in a field.
                this._StartPerformAutoDetectionStartupDispatcherOperation = this.Dispatcher.InvokeAsync(this.StartPerformAutoDetection, DispatcherPriority.Background);
            }
            else if (this._teeth2Mark != null && this._teeth2Mark.Count > 0)
            {
                // When teeth remain to be marked but auto start did not happen, the reason is
                // logged: auto start off, then unavailability, then any other cause. Existing
                // marked teeth are logged separately. Define-centers mode is then switched on.
                if (this._teethMarked == null || this._teethMarked.Count == 0)
                {
                    if (!ApplicationSettings.MultiToothSegmentationAutoStart)
                    {
                        this.StatisticsLogUsage("AutoDetectionOnStartSkippedDueToSetting");
                    }
                    else if(!isPerformAutoDetectionAvailable)
                    {
                        this.StatisticsLogUsage("AutoDetectionOnStartSkippedDueToCloudSettings");
                    }
                    else
                    {
                        this.StatisticsLogUsage("AutoDetectionOnStartSkippedDueToOtherReason");
                    }
                }
                else
                {
                    this.StatisticsLogUsage("AutoDetectionOnStartSkippedDueToMarkedTeethExist");
                }

                this.btnDefineToothCenters.IsChecked=true; // define center
            }
            else
            {
                this.StatisticsLogUsage("AutoDetectionOnStartSkippedDueToNoTeethToMark");
            }
            // UpdateAcceptEnabled is called again after _PrepareControlActionAsyncDone is set, so
            // the second call sees preparation as finished.
            this.UpdateAcceptEnabled();
            this.UpdateCorrectionTabEnabled();
            this.RejectEnabled = true;
            this._PrepareControlActionAsyncDone = true;
            this.UpdateAcceptEnabled();
        }

        #endregion
    }
}
