/*
 * Sets up the prosthetic tooth placement control each time it opens. It prepares the processor,
 * saves the scene's visibility flags and builds a detached alignment gizmo. It then loads the
 * tooth and preset libraries off the UI thread and draws the model analysis overlays. Next it
 * restores the previous library, scaling and preset choices, falling back to computed defaults,
 * and can place teeth automatically. The order matters: libraries must be cached before the combo
 * boxes are filled, and the initial undo state is recorded only after every placement step has
 * run.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class ProstheticToothPlacementProcessorControl
    {
        /// <summary>
        /// Because the method is async void, the exceptions thrown below
        /// (StopProcessorControlWithoutErrorException, a rethrown UserBreakException) are raised on
        /// the synchronization context that started it, not returned in a Task.
        /// </summary>
        private async void Initialize()
        {
            #region Preparations and State checks

            // The processor is prepared before any of its parts, applicable teeth or previously
            // selected values are read further down.
            m_processor.PrepareAction();

            // The current flags are saved before this method hides parts (To Be Removed parts, new
            // vestibulum, upper jaw), so the original state is captured;
            // UpdateTransparencyAndVisibilityFlag is applied near the end.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();
            // Arrow distance is 0.3 when any part to modify is a production blank alignment part,
            // otherwise 0.5; e.g. a case with no such part gets 0.5.
            float arrowDist =
                Processor
                    .GetAllPartsToModify(false)
                    .Where(tp => ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains(tp.PartType))
                    .Any()
                    ? 0.3f
                    : 0.5f;
            // The gizmo is bound to the current scene; arrowDist from the check above is its last
            // argument.
            _alignControl = new AlignmentEditInterface(
                GetScene(),
                0.6f,
                0.5f,
                arrowDist);
            // Finished drag edits on the gizmo are delivered to OnAlignEditFinished.
            _alignControl.EditActionFinishedEvent += OnAlignEditFinished;
            // The gizmo starts detached from the viewer, with rotation and translation arrows
            // enabled and serialization turned off.
            _alignControl.IsAddedToViewer = false;
            _alignControl.RotationArrowsVisible = true;
            _alignControl.TranslationArrowsVisible = true;
            _alignControl.SerializationDisabled = true;
            // The undo/redo control and this method share _undoRedo; the initial denture state is
            // pushed onto it as the very last step.
            undoRedoControl.UndoRedoEngine = _undoRedo;

            Jaw? jaw = GetJaw();
            // With no jaw the case is treated as not being a single-arch denture.
            bool isSingleArchDentureCase = jaw?.IsSingleArchDentureCase ?? false;

            #endregion

            #region Libraries
            // While the async helper runs, the tab control is disabled and a busy indicator is
            // shown, so the user cannot change tabs during library loading.
            AsyncAwaitHelper.DisableTheseControlsWhileRunning = [tabControl];
            ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;

            BusyDescription = ConfigBase.Translation["DentalProcessors.ProstheticToothPlacementProcessorInitLibraries.DescriptionText"];

            try
            {
                // A forced reload empties both caches, so the UpdateLibraryCache calls below
                // rebuild them instead of reusing earlier results.
                if (ApplicationSettings.TotalProsthesisForceReloadAllLibrariesOnToothPlacementStart)
                {
                    ProstheticToothSet.ClearLibraryCache();
                    ProstheticToothPreset.ClearLibraryCache();
                }

                // ??= keeps any delegate already assigned and only installs the processor's lock
                // check when none is set.
                ProstheticToothSet.RefreshToothLibraryLockedStatusDelegate ??= ProstheticToothPlacementProcessor.IsToothLibraryLocked;

                // Wait until the DRM cert cache was built for the ToothLibraryModuleChecks
                if (ProstheticToothSet.ProstheticToothWaitParseFolderIntoDRMCertCacheTaskToWaitForBeforeAccessingDRM is Action waitForDRM)
                {
                    // This branch runs only when a DRM wait action has been published; the busy
                    // text switches to the module check message for its duration.
                    BusyDescription = ConfigBase.Translation["DentalProcessors.ProstheticToothPlacementProcessorInitLibrariesModuleChecks.DescriptionText"];

                    // The blocking wait runs on a thread-pool task and is waited on with the last
                    // task's cancellation token, so a cancel ends the wait by throwing instead of
                    // blocking until the DRM cache exists.
                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        // The using declaration disposes the benchmark when the lambda returns, so
                        // it times only the DRM wait.
                        using var benchmark = new BenchmarkToken("ProstheticToothPlacementProcessorControl.InitProstheticToothSets.ToothLibraryModuleChecks");
                        Task.Run(() =>
                        {
                            waitForDRM();
                        }).Wait(AsyncAwaitHelper.GetCancellationTokenOfLastTask().Value);
                    });
                }

                // The general library loading text is restored once the module checks are done.
                BusyDescription = ConfigBase.Translation["DentalProcessors.ProstheticToothPlacementProcessorInitLibraries.DescriptionText"];

                // Cache library data into memory and cache library folders for faster initialization when the InitProstheticToothSets function is called next
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    // The tooth set cache is updated inside the benchmark block, so only this
                    // update is timed under that name.
                    using (var benchmark = new BenchmarkToken("ProstheticToothPlacementProcessorControl.InitProstheticToothSets"))
                    {
                        ProstheticToothSet.UpdateLibraryCache(watchDog: AsyncAwaitHelper.WatchDog);
                        if (ProstheticToothSet.RefreshToothLibraryLockedStatusDelegate == null)
                        {
                            ProstheticToothSet.RefreshToothLibraryLockedStatusDelegate = ProstheticToothPlacementProcessor.IsToothLibraryLocked;
                            ProstheticToothSet.RefreshToothLibraryLockedStatus();
                        }
                    }

                    // Presets are cached only when presets are enabled; otherwise their library is
                    // left untouched here.
                    if (ApplicationSettings.TotalProsthesisPresetsEnabled)
                    {
                        using (var benchmark = new BenchmarkToken("ProstheticToothPlacementProcessorControl.InitProstheticToothPreset"))
                            ProstheticToothPreset.UpdateLibraryCache(watchDog: AsyncAwaitHelper.WatchDog);
                    }
                });
            }
            catch (UserBreakException)
            {
                // A user cancel is rethrown unchanged so it is not reported as an error by the
                // generic handler below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure while loading libraries is reported, and the control is then
                // stopped through StopProcessorControlWithoutErrorException.
                ErrorReporting.HandleException(
                    new Exception("ProstheticToothPlacementProcessorControl Exception while initializing libraries", ex));

                throw new StopProcessorControlWithoutErrorException();
            }

            // Libraries are ready; the busy text returns to the processor's normal description.
            BusyDescription = ConfigBase.Translation["DentalProcessors.ProstheticToothPlacementProcessor.DescriptionText"];
            #endregion

            #region To Be Removed Mitigation
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                // Remove all To Be Removed parts @60% opacity.  Only show To Be Removed part when art brush is enabled.
                ToothPart? ttbr = tooth[ToothPartType.ToBeRemovedEditMode];
                // To Be Removed edit parts are hidden for every applicable tooth.
                if (ttbr != null)
                    ttbr.Visible = false;

                ToothPart? tbr = tooth[ToothPartType.ToothToBeRestored];
                ToothPart? nv = tooth[ToothPartType.NewVestibulum];
                if (nv != null)
                {
                    // A new vestibulum with no tooth to be restored, or one with zero triangles,
                    // is removed outright.
                    if (tbr == null || tbr.TriangleCount == 0)
                    {
                        nv.RemovePart();
                    }
                    else
                    {
                        // Otherwise the original library model is placed to match the prosthetic
                        // tooth, and the new vestibulum is looked up again afterwards instead of
                        // reusing the old reference.
                        ProstheticToothPlacementProcessor.PlaceOriginalProstheticToothLibraryModelAccordingToProstheticTooth(tooth);
                        nv = tooth[ToothPartType.NewVestibulum];
                        if (nv != null)
                        {
                            // If the ProstheticTooth was changed by processors, don't hide the original library model
                            if (!(ProstheticToothPlacementProcessor.WasProstheticToothPossiblyChangedByProcessors(tbr, false) ?? false))
                                nv.Visible = false;
                        }
                    }
                }
            }
            #endregion

            #region Model Analysis
            // The analysis is built for the scene, the jaw (may be null) and the lower/upper flag,
            // then its saved values are restored from mesh metadata before anything is drawn.
            ModelAnalysis = new ProstheticModelAnalysisData(GetScene(), jaw, m_processor.ApplicapleTeethAreLowerOrUpper);
            ModelAnalysis.RestoreFromMeshMetaData();

            // Each call below creates or refreshes one overlay from the same analysis data; the
            // setup plane and labial limits also need the applicable teeth.
            m_ModelanAlysisVisualization = new(ModelAnalysis);

            m_ModelanAlysisVisualization.CreateOrUpdateOcclusalPlaneVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateBasicStaticLineVisualization(0.2);
            m_ModelanAlysisVisualization.CreateOrUpdateMolarPointsVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateStopLineVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateFirstPremolarPositionVisualization();
            m_ModelanAlysisVisualization.UpdateFinalSetupLineVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateFinalSetupPlaneVisualization(m_processor.ApplicableTeeth);
            m_ModelanAlysisVisualization.CreateOrUpdateLabialSurfaceLimitsVisualization(m_processor.ApplicableTeeth);
            m_ModelanAlysisVisualization.CreateOrUpdateRapheMedianPlaneVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateFirstRugaLateralVisualization();
            m_ModelanAlysisVisualization.CreateOrUpdateLingualFrenulumVisualization();

            // The upper jaw is hidden in every analysis mode except SagittalMidlinesFromTheMiddle.
            if (ModelAnalysis.UpperJaw != null && ModelAnalysis.Mode != ProstheticModelAnalysisData.ModelAnalyseType.SagittalMidlinesFromTheMiddle)
                ModelAnalysis.UpperJaw.Visible = false;

            // Calling the handler once with null brings dependent state in line with the jaw
            // visibility set just above, before any event fires.
            Jaw_OnVisibilityChanged(null);

            if (ModelAnalysis.LowerJaw != null)
            {
                // Unsubscribing first keeps the handler attached once if Initialize runs again on
                // the same jaw objects; removing a handler that is not attached does nothing.
                ModelAnalysis.LowerJaw.OnVisibilityChanged -= Jaw_OnVisibilityChanged;
                ModelAnalysis.LowerJaw.OnVisibilityChanged += Jaw_OnVisibilityChanged;
            }
            if (ModelAnalysis.UpperJaw != null)
            {
                ModelAnalysis.UpperJaw.OnVisibilityChanged -= Jaw_OnVisibilityChanged;
                ModelAnalysis.UpperJaw.OnVisibilityChanged += Jaw_OnVisibilityChanged;
            }
            #endregion

            #region Transposed UI
            // The flag is tri-state: true gives lower only, false gives upper only, null gives
            // both (upper = !(v ?? false), lower = v ?? true).
            bool? applicableTeethAreLowerOrUpper = m_processor.ApplicapleTeethAreLowerOrUpper;
            bool applicableTeethAreUpper = !(applicableTeethAreLowerOrUpper ?? false);
            bool applicableTeethAreLower = applicableTeethAreLowerOrUpper ?? true;

            // The anterior upper selector is collapsed when only lower teeth apply, and the lower
            // one when only upper teeth apply.
            if (!applicableTeethAreUpper)
            {
                labelAnteriorUpper.Visibility = Visibility.Collapsed;
                comboBoxAnteriorUpper.Visibility = Visibility.Collapsed;
            }
            if (!applicableTeethAreLower)
            {
                labelAnteriorLower.Visibility = Visibility.Collapsed;
                comboBoxAnteriorLower.Visibility = Visibility.Collapsed;
            }

            dockPanelFilters.Visibility = ApplicationSettings.TotalProsthesisProstheticToothPlacementShowFilters
                ? Visibility.Visible
                : Visibility.Collapsed;
            #endregion

            #region Initialize based on Previous Selection

            #region Get previous selections
            // Previous selections are library identifiers; an empty string means nothing was
            // stored for that slot.
            string posLeft = m_processor.GetPreviouslySelectedPosteriorSetLeft();
            string posRight = m_processor.GetPreviouslySelectedPosteriorSetRight();
            string anUp = m_processor.GetPreviouslySelectedAnteriorUpper();
            string anLo = m_processor.GetPreviouslySelectedAnteriorLower();

            // Symmetric posterior set, put the selected value into both combo boxes
            if (string.IsNullOrEmpty(posLeft) != string.IsNullOrEmpty(posRight))
            {
                string symSetName = string.IsNullOrEmpty(posLeft) ? posRight : posLeft;
                posLeft = symSetName;
                posRight = symSetName;
            }

            ProstheticToothSet.PosteriorSet? posteriorLeft;
            ProstheticToothSet.PosteriorSet? posteriorRight;
            ProstheticToothSet.AnteriorUpperSet? anteriorUpper;
            ProstheticToothSet.AnteriorLowerSet? anteriorLower;
            {
                // An unknown identifier, or one that resolves to a different set kind, yields null
                // through the as cast.
                posteriorLeft = ProstheticToothSet.GetToothSetByIdentifier(posLeft) as ProstheticToothSet.PosteriorSet;
                posteriorRight = ProstheticToothSet.GetToothSetByIdentifier(posRight) as ProstheticToothSet.PosteriorSet;
                anteriorUpper = ProstheticToothSet.GetToothSetByIdentifier(anUp) as ProstheticToothSet.AnteriorUpperSet;
                anteriorLower = ProstheticToothSet.GetToothSetByIdentifier(anLo) as ProstheticToothSet.AnteriorLowerSet;

                List<string> lockedToothSetNames = [];
                // Locked libraries are dropped from the restored selection; a null lock state
                // counts as unlocked. Distinct is applied because a symmetric posterior set can
                // appear on both sides.
                if (posteriorLeft != null && (posteriorLeft.IsToothLibraryLocked ?? false))
                {
                    lockedToothSetNames.Add(posteriorLeft.Name);
                    posteriorLeft = null;
                }
                if (posteriorRight != null && (posteriorRight.IsToothLibraryLocked ?? false))
                {
                    lockedToothSetNames.Add(posteriorRight.Name);
                    posteriorRight = null;
                }
                if (anteriorUpper != null && (anteriorUpper.IsToothLibraryLocked ?? false))
                {
                    lockedToothSetNames.Add(anteriorUpper.Name);
                    anteriorUpper = null;
                }
                if (anteriorLower != null && (anteriorLower.IsToothLibraryLocked ?? false))
                {
                    lockedToothSetNames.Add(anteriorLower.Name);
                    anteriorLower = null;
                }

                if (lockedToothSetNames.Count > 0)
                    SolverenNotification.Show(
                        ConfigBase.Translation.StringFormat("ProstheticToothLibraryLockedNotification", string.Join("\n", lockedToothSetNames.Distinct())),
                        ConfigBase.Translation["ProstheticToothPlacementProcessor.MissingLibraryNotification.Title"],
                        MessageBoxImage.Warning);

                // Every slot that is null but had a stored identifier is reported as missing;
                // anterior slots are checked only for the arch that applies.
                List<string> deletedToothSetNames = [];
                if (posteriorLeft == null && !string.IsNullOrEmpty(posLeft))
                    deletedToothSetNames.Add(posLeft);
                if (posteriorRight == null && !string.IsNullOrEmpty(posRight))
                    deletedToothSetNames.Add(posRight);
                if (applicableTeethAreUpper && anteriorUpper == null && !string.IsNullOrEmpty(anUp))
                    deletedToothSetNames.Add(anUp);
                if (applicableTeethAreLower && anteriorLower == null && !string.IsNullOrEmpty(anLo))
                    deletedToothSetNames.Add(anLo);

                if (deletedToothSetNames.Any())
                    SolverenNotification.Show(
                        ConfigBase.Translation.StringFormat(
                            "ProstheticToothPlacementProcessor.MissingLibraryNotification.Description",
                            string.Join("\n", deletedToothSetNames.Distinct().Select(o => "- " + o))),
                        ConfigBase.Translation["ProstheticToothPlacementProcessor.MissingLibraryNotification.Title"],
                        MessageBoxImage.Warning);
            }

            // The production blank alignment mode gets its default before it is read by
            // IsPresetTabRequiredDueToProductionBlankAlignmentMode further down.
            SelectedDenturePresetProductionBlankAlignmentMode_InitializeDefault();

            // Only teeth with a stored scaling mode are included; a stored value that parses to
            // the enum default is replaced by the default mode from settings.
            Dictionary<Tooth, ProstheticToothScalingMode> previousScalingModesForTeeth =
                m_processor.ApplicableTeeth
                .Where(t => t.GetConstructionParamIfSet(ConstructionParam.ProstheticToothScalingMode) != null)
                .ToDictionary(
                    t => t,
                    t => t.GetConstructionParamAsEnum(ConstructionParam.ProstheticToothScalingMode, ProstheticToothSet.ProstheticToothScalingModeIfUnknown) switch
                    {
                        ProstheticToothScalingMode scalingMode when scalingMode != default => scalingMode,
                        _ => ProstheticToothSet.GetDefaultScalingModeForProstheticToothFromSettings()
                    });

            // Required when no tooth is Removed and either some tooth is NotScalable, or some
            // OptionallyScalable tooth is connected to a neighbor while bridge connectors are
            // allowed. E.g. {NotScalable, OptionallyScalable} gives true; adding one Removed tooth
            // gives false.
            bool isAnyToothSetOfAnyScaleSizeRequired =
                !previousScalingModesForTeeth.Any(kvp => (int)kvp.Value == (int)ProstheticToothScalingMode.Removed) &&
                (
                    previousScalingModesForTeeth.Any(kvp => kvp.Value == ProstheticToothScalingMode.NotScalable) ||
                    previousScalingModesForTeeth.Any(kvp => kvp.Value == ProstheticToothScalingMode.OptionallyScalable && ApplicationSettings.TotalProsthesisBridgeConnectorsAllowed && (kvp.Key.ConnectToMesialNeighbor || kvp.Key.ConnectToDistalNeighbor)));

            // Filter choice: a stored filter wins; otherwise any Removed tooth gives NotScalable,
            // and any NotScalable tooth gives OptionallyScalable; if neither applies, the property
            // keeps its current value.
            ProstheticToothPlacementProcessor.ScalableLibraryFilter? selectedScalableLibraryFilter = m_processor.GetPreviouslySelectedScalableLibraryFilter();

            if (selectedScalableLibraryFilter is { } someScalableLibraryFilter)
                SelectedScalableLibraryFilter = someScalableLibraryFilter;
            else if (previousScalingModesForTeeth.Any(kvp => (int)kvp.Value == (int)ProstheticToothScalingMode.Removed))
                SelectedScalableLibraryFilter = ProstheticToothPlacementProcessor.ScalableLibraryFilter.NotScalable;
            else if (previousScalingModesForTeeth.Any(kvp => kvp.Value == ProstheticToothScalingMode.NotScalable))
            {
                if (previousScalingModesForTeeth.All(kvp => (int)kvp.Value != (int)ProstheticToothScalingMode.Removed))
                    SelectedScalableLibraryFilter = ProstheticToothPlacementProcessor.ScalableLibraryFilter.OptionallyScalable;
            }

            bool? previousScaleOptionallyScalableTeeth = m_processor.GetPreviouslySelectedScaleOptionallyScalableTeeth();

            // Both scaling checkboxes bind against this control.
            checkBoxTeethScalable.DataContext = this;
            checkBoxTeethScalableForPresets.DataContext = this;

            // Item1 is each tooth's scaling mode; Item2 and Item3 are tested below as its two
            // connector flags.
            Dictionary<int, Tuple<ProstheticToothScalingMode, bool, bool>> scalingModesAndConnectorInformation =
                m_processor.ScalingModesAndConnectorInformationForTeethBeforeProcessorWasRun(previousScalingModesForTeeth);

            // True when connectors are allowed, the setting is on, and some OptionallyScalable
            // tooth has either connector flag set.
            bool uncheckIfScalableToothHasBridgeConnectors =
                ApplicationSettings.TotalProsthesisBridgeConnectorsAllowed &&
                ApplicationSettings.TotalProsthesisProstheticToothPlacementUncheckCheckboxIfThereAreOptionallyScalableTeethWithBridgeConnectors &&
                scalingModesAndConnectorInformation.Any(
                    kvp => kvp.Value.Item1 == ProstheticToothScalingMode.OptionallyScalable
                           && (kvp.Value.Item2 || kvp.Value.Item3));

            // True when the setting is on and some OptionallyScalable tooth has no connector, or
            // when connectors are not allowed at all and any tooth is OptionallyScalable.
            bool uncheckIfNotConnected =
                ApplicationSettings.TotalProsthesisProstheticToothPlacementUncheckCheckboxIfAtLeastOneOptionallyScalableToothIsNotConnected &&
                scalingModesAndConnectorInformation.Any(
                    kvp => kvp.Value.Item1 == ProstheticToothScalingMode.OptionallyScalable
                           && (!ApplicationSettings.TotalProsthesisBridgeConnectorsAllowed ||
                               (!kvp.Value.Item2 && !kvp.Value.Item3)));

            // A stored checkbox value wins; otherwise the box is checked only if scaled sets are
            // required and neither uncheck rule applies.
            TeethScalable = previousScaleOptionallyScalableTeeth ?? (isAnyToothSetOfAnyScaleSizeRequired && !uncheckIfScalableToothHasBridgeConnectors && !uncheckIfNotConnected);
            #endregion

            // The counter is raised while ItemsSource and SelectedItem are set by code and lowered
            // in finally, so it returns to its prior value even if a step throws; being a counter
            // it also tolerates nesting.
            m_ignoreCustomComboxLibrarySelectionEvents++;
            try
            {
                #region Prepare ComboBoxes with suiting ToothSets
                // Both posterior selectors share one collection, so its group header setup is done
                // once.
                comboBoxPosteriorLeft.ItemsSource = PosteriorSets;
                WPFMakeGroupStyleHeaderTemplateWork(PosteriorSets, "CategoriesForGrouping");
                comboBoxPosteriorRight.ItemsSource = PosteriorSets;
                comboBoxAnteriorUpper.ItemsSource = AnteriorUpperSets;
                WPFMakeGroupStyleHeaderTemplateWork(AnteriorUpperSets, "CategoriesForGrouping");
                comboBoxAnteriorLower.ItemsSource = AnteriorLowerSets;
                WPFMakeGroupStyleHeaderTemplateWork(AnteriorLowerSets, "CategoriesForGrouping");
                comboBoxPreset.ItemsSource = PresetsFiltered;
                WPFMakeGroupStyleHeaderTemplateWork(PresetsFiltered, "CategoriesForGrouping");

                // Without the filterable setting the four library selectors are plain,
                // non-editable drop-downs.
                if (!ApplicationSettings.TotalProsthesisProstheticToothPlacementEnableFilterableComboBox)
                {
                    comboBoxPosteriorLeft.IsEditable = false;
                    comboBoxPosteriorRight.IsEditable = false;
                    comboBoxAnteriorUpper.IsEditable = false;
                    comboBoxAnteriorLower.IsEditable = false;
                }

                // jaw is not { X: false } holds when jaw is null or X is true, so in a single-arch
                // case an arch is wanted unless the jaw explicitly says it is not a denture there;
                // non single-arch cases want both.
                bool wantUpperTeeth =
                    !isSingleArchDentureCase || jaw is not { IsFullDentureOrSingleArchDentureCaseOnUpperJaw: false };
                bool wantLowerTeeth =
                    !isSingleArchDentureCase || jaw is not { IsFullDentureOrSingleArchDentureCaseOnLowerJaw: false };
                // Posterior sets always count; anterior sets count only for wanted arches. A total
                // of zero sets NoCompatibleLibrariesAvailable.
                int totalCompatibleLibrariesCount =
                    PosteriorSets.Count +
                    (wantUpperTeeth ? AnteriorUpperSets.Count : 0) +
                    (wantLowerTeeth ? AnteriorLowerSets.Count : 0);
                NoCompatibleLibrariesAvailable = totalCompatibleLibrariesCount == 0;

                ProstheticToothSet.PosteriorSet? _posteriorOptLeft = null;
                ProstheticToothSet.PosteriorSet? _posteriorOptRight = null;
                ProstheticToothSet.AnteriorUpperSet? _anteriorOptUpper = null;
                ProstheticToothSet.AnteriorLowerSet? _anteriorOptLower = null;

                // Scalable default sets are computed only when scaled sets are required; otherwise
                // the four optional slots stay null.
                if (isAnyToothSetOfAnyScaleSizeRequired)
                {
                    ProstheticToothPlacementProcessor.DefaultScalableSets(
                        ref _posteriorOptLeft,
                        ref _posteriorOptRight,
                        ref _anteriorOptUpper,
                        ref _anteriorOptLower,
                        jaw,
                        FilterToothSetByScalingModeAndLibraryRestrictionRegEx);
                }

                // Posterior defaults are used only when nothing was stored at all; after the
                // symmetry step an empty left identifier means the right one is empty too.
                if (isAnyToothSetOfAnyScaleSizeRequired)
                {
                    if (string.IsNullOrEmpty(posLeft))
                    {
                        if (posteriorLeft == null)
                            posteriorLeft = _posteriorOptLeft;

                        if (posteriorRight == null)
                            posteriorRight = _posteriorOptRight;
                    }
                }

                // Still-missing posterior sides are filled from the best match for the measured
                // Distance3436 and Distance4446; sides already set are kept.
                if (string.IsNullOrEmpty(posLeft))
                    if (posteriorLeft == null || posteriorRight == null)
                    {
                        ProstheticToothSet.PosteriorSet? posteriorFromJawLeft = null;
                        ProstheticToothSet.PosteriorSet? posteriorFromJawRight = null;
                        ProstheticToothPlacementProcessor.FindBestPosteriorSets(
                            ModelAnalysis.Distance3436,
                            ModelAnalysis.Distance4446,
                            out posteriorFromJawLeft,
                            out posteriorFromJawRight,
                            jaw,
                            FilterToothSetByScalingModeAndLibraryRestrictionRegEx);

                        if (posteriorLeft == null && posteriorFromJawLeft != null)
                            posteriorLeft = posteriorFromJawLeft;

                        if (posteriorRight == null && posteriorFromJawRight != null)
                            posteriorRight = posteriorFromJawRight;
                    }

                // Anterior slots are filled in order: scalable defaults, then the best pair for
                // Distance1323 if both are still empty, or else a set compatible with the one
                // already chosen.
                if (anteriorUpper == null || anteriorLower == null)
                {
                    if (isAnyToothSetOfAnyScaleSizeRequired)
                    {
                        if (anteriorUpper == null)
                            anteriorUpper = _anteriorOptUpper;
                        if (anteriorLower == null)
                            anteriorLower = _anteriorOptLower;
                    }

                    if (anteriorUpper == null && anteriorLower == null)
                    {
                        ProstheticToothSet.AnteriorUpperSet? anteriorFromJawUpper = null;
                        ProstheticToothSet.AnteriorLowerSet? anteriorFromJawLower = null;
                        ProstheticToothPlacementProcessor.FindBestAnteriorSets(
                            ModelAnalysis.Distance1323,
                            out anteriorFromJawUpper,
                            out anteriorFromJawLower,
                            jaw,
                            FilterToothSetByScalingModeAndLibraryRestrictionRegEx);

                        anteriorUpper = anteriorFromJawUpper;
                        anteriorLower = anteriorFromJawLower;
                    }
                    else if (anteriorUpper == null)
                        anteriorUpper = ProstheticToothPlacementProcessor.FindCompatibleAnteriorSet(
                            anteriorLower,
                            jaw,
                            FilterToothSetByScalingModeAndLibraryRestrictionRegEx) as ProstheticToothSet.AnteriorUpperSet;
                    else
                        anteriorLower = ProstheticToothPlacementProcessor.FindCompatibleAnteriorSet(
                            anteriorUpper,
                            jaw,
                            FilterToothSetByScalingModeAndLibraryRestrictionRegEx) as ProstheticToothSet.AnteriorLowerSet;
                }

                // These assignments happen while the counter is raised, so they do not trigger the
                // usual library selection handling.
                comboBoxPosteriorLeft.SelectedItem = posteriorLeft;
                comboBoxPosteriorRight.SelectedItem = posteriorRight;
                comboBoxAnteriorUpper.SelectedItem = anteriorUpper;
                comboBoxAnteriorLower.SelectedItem = anteriorLower;
                #endregion
            }
            finally
            {
                m_ignoreCustomComboxLibrarySelectionEvents--;
            }

            // The stored second molar option is applied to both the custom and the preset versions
            // of the setting.
            ProstheticToothPlacementProcessor.PlacementOfSecondMolar placementOfSecondMolar = m_processor.GetPreviouslySelectedPlacementOptionForSecondMolar();
            SelectedPlacementOptionForSecondMolar = placementOfSecondMolar;
            SelectedPlacementOptionForSecondMolarForPresets = placementOfSecondMolar;

            // True when every TemporaryBridge tooth has no tooth to be restored part; it is also
            // true when no applicable tooth is a TemporaryBridge.
            bool AreAllToBeRestoredTeethTemporaryBridge =
                m_processor.ApplicableTeeth
                    .Where(t => t.ReconstructionType == ReconstructionType.TemporaryBridge)
                    .All(t => t[ToothPartType.ToothToBeRestored] == null);

            ProstheticToothPreset? previousPreset = m_processor.GetPreviouslySelectedPresetIfAvailable(false);

            // When a preset was used before, accepting must not re-apply it; this flag records
            // that.
            if (previousPreset != null)
                m_PresetModeForbidsApplyOnAccept = true;

            bool isPresetsSelected = false;
            {
                if (IsPresetTabAvailable)
                {
                    // The stored preset usage is combined over all applicable teeth, with the
                    // presets-by-default setting as fallback.
                    bool? presetPreviouslyUsed = GetCombinedParameterForAllTeeth(m_processor.ApplicableTeeth, ConstructionParam.WelnodorToothLibraryPresetUsed, ApplicationSettings.TotalProsthesisPresetsUseByDefault);
                    // The preset tab is chosen when a preset was stored, when presets were used
                    // before and the teeth condition holds with at least one filtered preset, or
                    // when alignment mode or settings require presets.
                    isPresetsSelected = previousPreset != null ||
                                        (
                                            (presetPreviouslyUsed ?? false) &&
                                            AreAllToBeRestoredTeethTemporaryBridge &&
                                            PresetsFiltered.Count > 0)
                                        || IsPresetTabRequiredDueToProductionBlankAlignmentMode
                                        || ApplicationSettings.TotalProsthesisPresetsEnforceUseAndDisallowCustom;

                    if (previousPreset != null)
                    {
                        // A stored preset is selected only if it is among the combo's items.
                        if (comboBoxPreset.Items.Contains(previousPreset))
                        {
                            comboBoxPreset.SelectedItem = previousPreset;
                            isPresetsSelected = true;
                        }
                        else
                        {
                            // Not available so behave as if there was no remembered selection.
                            previousPreset = null;
                        }
                    }
                }
            }

            // Button states are refreshed only after all selections above are in place.
            UpdateButtonStates();

            // The transparency and visibility flags saved at the start are applied again.
            UpdateTransparencyAndVisibilityFlag();

            // Single-arch cases use different labels for the two posterior selectors.
            if (isSingleArchDentureCase)
            {
                labelPosteriorLeft.Content = ConfigBase.Translation["ProstheticToothModelEditor.PosteriorSet.Left.SingleArchDenture"];
                labelPosteriorRight.Content = ConfigBase.Translation["ProstheticToothModelEditor.PosteriorSet.Right.SingleArchDenture"];
            }

            // Wrong tooth scaling is checked, and where possible corrected, before any placement
            // runs.
            if (ApplicationSettings.TotalProsthesisProstheticToothScalingDetectionOnToothPlacementStart)
            {
                ProstheticToothSet.CheckOrFixWrongToothScaling(m_processor.ApplicableTeeth);
            }

            // Automatic placement runs only for custom mode, with all libraries selected and the
            // teeth condition met; posterior teeth are placed before anterior ones.
            if (ApplicationSettings.TotalProsthesisProstheticToothPlacementAutomaticInitialPlacement &&
                AreAllToBeRestoredTeethTemporaryBridge &&
                LibrariesAreSelected() &&
                !isPresetsSelected)
            {
                buttonPlacePosteriorTeeth_Click(this, null);
                buttonPlaceAnteriorTeeth_Click(this, null);
            }

            if (isPresetsSelected)
            {
                // Preset setup runs in its own try: a user cancel is ignored here, and other
                // errors are reported without aborting the rest of initialization.
                try
                {
                    tabItemPreset.IsSelected = true;

                    // When presets are forced, the custom tab is both disabled and collapsed so it
                    // cannot be reached.
                    if (IsPresetTabRequiredDueToProductionBlankAlignmentMode ||
                            ApplicationSettings.TotalProsthesisPresetsEnforceUseAndDisallowCustom)
                    {
                        tabItemCustom.IsEnabled = false;
                        tabItemCustom.Visibility = Visibility.Collapsed;
                    }

                    // With automatic placement on and no preset selected yet, a preset is picked
                    // automatically.
                    if (ApplicationSettings.TotalProsthesisProstheticToothPlacementAutomaticInitialPlacement &&
                        AreAllToBeRestoredTeethTemporaryBridge &&
                        comboBoxPreset.SelectedItem == null)
                    {
                        buttonAutoSelectPreset_Click(this, null);
                    }
                }
                catch (UserBreakException)
                {
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("TotalProsthesisbuttonAutoSelectPresetCrash", ex));
                }
            }

            // The previous placement is applied after any automatic placement above.
            ApplyPreviousPlacement();

            // The initial undo state is captured last, so undoing returns to the fully initialized
            // placement.
            _undoRedo.Add(new DentureTransformationState(this, DentureInitialPlacement));

            #endregion
        }
    }
}
