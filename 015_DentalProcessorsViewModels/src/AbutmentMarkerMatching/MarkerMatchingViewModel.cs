/*
 * Drives the interactive matching of an implant library marker part (loaded as the Anchor part)
 * and its support part against a marker or jaw scan for one tooth's model. A rough match comes
 * from a user click on the scan through RoughMatchingCommand. Full matching then refines it with
 * the marker cut ratio, either through FullMatchingCommand or automatically after a delay when the
 * ratio or the selected implant configuration changes; teeth that allow implant reference matching
 * are matched without a click. Results are written to the model's Matrix and applied to the
 * library parts. The support can afterwards be rotated through widgets whose mouse-down and
 * mouse-up handlers back up part opacities, update the matrix and restore the opacities.
 * OnModelLoaded wires all model listeners and the rotation helper, OnModelUnloaded tears them
 * down, and the AsyncAwaitHelper must be assigned before any matching can run.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.Services;
using DentalConfig.UI;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalData.LibraryServices;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using DentalConfig.Services.UI;
using DentalConfig.Services.Timers;
using GalaSoft.MvvmLight;
using CastExtension = DentalConfig.TypeExtensions.CastExtension;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public sealed partial class MarkerMatchingViewModel : ViewModelWithModel<MarkerMatchingForToothModel>,
        IMarkerMatchingViewModel
    {
        /// <summary>
        /// Option shown first (index 0) in the dialog raised when the previous support
        /// transformation cannot be reused; choosing it lets the selection handler go on to reload
        /// the parts and rematch.
        /// </summary>
        internal static readonly CaptionDescriptionIcon
            ImpossibleReuseOfSupportTransformationRematchOption = new CaptionDescriptionIcon
            {
                CaptionKeyword = "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Rematch.Caption",
                DescriptionKeyword = "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Rematch.Description",
                IconKeyword = "DentalProcessors.AbutmentMarkerProcessor.MenuEntry"
            };

        /// <summary>
        /// Second option (index 1, see ImpossibleReuseOfSupportTransformationCancelIndex); choosing
        /// it makes the selection handler remove the library parts instead of matching.
        /// </summary>
        internal static readonly CaptionDescriptionIcon
            ImpossibleReuseOfSupportTransformationCancelOption = new CaptionDescriptionIcon
            {
                CaptionKeyword = "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Cancel.Caption",
                DescriptionKeyword = "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Cancel.Description",
                IconKeyword = "Cancel.Icon"
            };

        /// <summary>
        /// Notification keys shown after a stored click was used to match automatically, either
        /// after a new selection or after the user chose to realign on unload; the description is
        /// formatted with the tooth's display number.
        /// </summary>
        internal const string AutomaticallyMatchInformationTitleTranslationKey = "AbutmentMarkerMatchingProcessor.AutomaticallyMatchedDespiteLibraryChange.Title";
        internal const string AutomaticallyMatchInformationDescriptionTranslationKey = "AbutmentMarkerMatchingProcessor.AutomaticallyMatchedDespiteLibraryChange.Description";

        /// <summary>
        /// Keys for the message box shown when matching is requested while the model reports the
        /// prosthetic as not installed.
        /// </summary>
        internal const string MatchingWithUninstalledProstheticImpossibleTitleTranslationKey =
            "AbutmentMarkerMatchingProcessor.MatchingWithUninstalledProstheticImpossible.Title";
        internal const string MatchingWithUninstalledProstheticImpossibleDescriptionTranslationKey =
            "AbutmentMarkerMatchingProcessor.MatchingWithUninstalledProstheticImpossible.Description";

        /// <summary>
        /// Keys for the warning shown when the selected library lacks the market clearance the
        /// software requires; both matching entry points check this before the installation check.
        /// </summary>
        internal const string
            MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleTitleTranslationKey =
                "AbutmentMarkerMatchingProcessor.MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossible.Title";

        internal const string
            MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleDescriptionTranslationKey =
                "AbutmentMarkerMatchingProcessor.MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossible.Description";

        /// <summary>
        /// Title and description keys of the two-option dialog built from the Rematch and Cancel
        /// options above.
        /// </summary>
        internal const string ImpossibleReuseOfSupportTransformationTitleTranslationKey =
            "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Title";

        internal const string ImpossibleReuseOfSupportTransformationDescriptionTranslationKey =
            "AbutmentMarkerMatchingProcessor.ImpossibleReuseOfSupportTransformation.Description";

        /// <summary>
        /// Translated text substituted for a missing connection ID in the compatibility dialog's
        /// description parameters.
        /// </summary>
        internal const string NotApplicableTranslationKey = "AbutmentMarkerMatchingProcessor.NotApplicable.Shorthand";

        /// <summary>
        /// Must equal the position of the Cancel option in the array passed to MultiMessageBoxShow;
        /// reordering that array without changing this value swaps the meaning of the user's
        /// choice.
        /// </summary>
        internal const int ImpossibleReuseOfSupportTransformationCancelIndex = 1;

        #region Backing Variables

        /// <summary>
        /// Set only after distances were drawn on the scan and marker; cleared at the start of
        /// every full matching run.
        /// </summary>
        private bool _isDistanceMapAvailable;
        /// <summary>
        /// True between a successful rough match and the next matching attempt; every early exit of
        /// the matching paths clears it.
        /// </summary>
        private bool _isFullMatchingPending;
        private ICommand _matchingCommand;
        /// <summary>
        /// Guards against overlapping full matching runs; it is set just before the rough-plus-full
        /// matching and reset by a disposable action when that scope ends, including when it ends
        /// by exception.
        /// </summary>
        private bool _fullMatchingRunning;

        /// <summary>
        /// One-shot delay timer for matching after a cut ratio change; it is replaced on each
        /// change and disposed after matching or on unload.
        /// </summary>
        private System.Threading.ITimer _matchingTimer;

        #endregion

        #region ViewModel data

        /// <summary>
        /// Created in OnModelLoaded from the model's main scene, then disposed and set to null in
        /// OnModelUnloaded; UpdateLibraryPartRotationHelper asserts and returns while it is null.
        /// </summary>
        private ILibraryPartRotationHelper _libraryPartRotationHelper;
        /// <summary>
        /// Opacities keyed by part type, captured at the first left mouse-down on a rotation widget
        /// and null again once restored on mouse-up or unload.
        /// </summary>
        private Dictionary<ToothPartType, double> _opacityBackup;
        /// <summary>
        /// Services injected by the constructor; the constructor stores them without null checks.
        /// </summary>
        private ILoadImplantPartsService LoadPartsService { get; }
        private IAbutmentMarkerMatchingConfigService ConfigService { get; }
        private IMarkerMatchingService MatchingService { get; }
        private IUIMessagingService UIMessagingService { get; }
        private IImplantLibraryCompatibilityService ImplantLibraryCompatibilityService { get; }
        private ILibraryPartRotationHelperFactoryService LibraryRotationPartHelperFactory { get; }
        private IMatchingVisualizationService VisualizationService { get; }
        private IProstheticComponentTypeService ProstheticComponentTypeService { get; }
        private IKeyboardService KeyboardService { get; }
        private ITimerFactoryService TimerFactory { get; }

        private ITranslationProvider TranslationService { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Writing through the model's Set lets the model raise its change event, which the handler
        /// registered in OnModelLoaded turns into a delayed automatic matching.
        /// </summary>
        public double MarkerCutRatio
        {
            get => ModelInternal.MarkerCutRatio;
            set => ModelInternal.Set(m => m.MarkerCutRatio, value);
        }

        public object SelectedImplantConfig => ModelInternal.SelectedImplantConfig;

        /// <summary>
        /// True once a matching result matrix is stored in the model; its change notification is
        /// raised by the model's Matrix listener.
        /// </summary>
        public bool MatchingResultsExist => ModelInternal.Matrix.HasValue;

        public bool ImplantConfigIsSelected => SelectedImplantConfig is not null;

        public double FalseColorMax => 0;

        public double FalseColorMin => 1;

        public bool IsDistanceMapAvailable
        {
            get => _isDistanceMapAvailable;
            private set => Set(ref _isDistanceMapAvailable, value);
        }

        public bool IsFullMatchingPending
        {
            get => _isFullMatchingPending;
            private set => Set(ref _isFullMatchingPending, value);
        }

        /// <summary>
        /// Created lazily on first access. Holding Ctrl while invoking it asks for distance
        /// coloring. It can execute only when rough matching is allowed and a click is stored, so
        /// it stays disabled for teeth that allow implant reference matching, because
        /// CanPerformRoughMatching is false for them.
        /// </summary>
        public ICommand FullMatchingCommand => _matchingCommand ??= new RelayCommandAsync(async _ =>
            {
                try
                {
                    await PerformMatchingAsyncIfNothingAlreadyRunning(KeyboardService.IsCtrlPressed);
                }
                catch(UserBreakException)
                {
                    // Aborts silently
                }
            },
            _ => CanPerformRoughMatching && HasClick);

        /// <summary>
        /// Refuses to start when no marker part is loaded, a support rotation is in progress or
        /// another full matching is running; it then returns false and clears the pending flag.
        /// </summary>
        private async Task<bool> PerformMatchingAsyncIfNothingAlreadyRunning(bool doesUserRequireDistancesDisplayed)
        {
            if (ModelInternal.MarkerPart is null ||
                _libraryPartRotationHelper?.RotationOngoing is true ||
                _fullMatchingRunning)
            {
                IsFullMatchingPending = false;
                return false;
            }

            return await PerformMatchingAsync(doesUserRequireDistancesDisplayed);
        }

        /// <summary>
        /// Tries implant reference matching first and returns true at once if it yields a matrix.
        /// Otherwise a stored click is needed. Through the AsyncAwaitHelper it repeats rough
        /// matching from the click, places the marker relative to its already applied matrix, runs
        /// full matching against the marker scan (or the jaw scan if there is none) and composes
        /// rough times full into the final matrix. A null final matrix ends in
        /// ResetModelOnFailedMatching.
        /// </summary>
        private async Task<bool> PerformMatchingAsync(bool doesUserRequireDistancesDisplayed)
        {
            // Reset matrix
            ModelInternal.Set(m => m.SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists, null);
            // Care, do not move (Entails that transformation gets set after matching below)
            ModelInternal.Set(m => m.IsMatchedByReusingSupportPosition, false);

            // Visual and pending state are cleared before any early return, so a refused run
            // leaves no stale distance-map flag.
            IsDistanceMapAvailable = false;
            Matrix4? matrix = null;
            var passDistances = false;
            IsFullMatchingPending = false;

            // Both disposables end before the result handling below, so the failure reset and the
            // final visual update run outside this scope.
            using (var benchmarkToken = new BenchmarkToken("MatchingBenchmark"))
            using (var suppressDrawLock = new SuppressDrawLock(ModelInternal.MainScene, 10))
            {
                if (ModelInternal.MarkerPart is null)
                {
                    return false;
                }

                // Checked only after the marker check, so a missing helper throws only when
                // matching would actually run.
                if (_asyncAwaitHelper is null)
                {
                    throw new Exception("AsyncAwaitHelper must be passed when loading the model)");
                }

                // Implant reference matching needs no click. When it returns a matrix, the parts
                // are placed, the model matrix is stored and the visuals are refreshed; distance
                // visualization and the click persistence done for click-based matches are
                // skipped.
                var implantReferenceMatrixToApply = MatchingService.PerformImplantReferenceMatching(ModelInternal.Tooth, ModelInternal.MarkerPart, ModelInternal.JawScan);
                if (implantReferenceMatrixToApply is not null)
                {
                    ApplyMatrix(implantReferenceMatrixToApply.Value);
                    
                    ModelInternal.Set(m => m.Matrix, implantReferenceMatrixToApply.Value);

                    UpdateLibraryPartRotationHelper();
                    UpdateMarkerAndSupportVisual();
                    return true;
                }
                
                if (ModelInternal.ClickModel is null)
                {
                    // No rough click, nothing to do
                    return false;
                }

                _fullMatchingRunning = true;
                // A using declaration is disposed when the enclosing using block ends, so the
                // running flag is reset on success, on failure and on UserBreakException alike.
                using var stopTokenUpdate = new DisposableAction(() => _fullMatchingRunning = false);

                // passDistances becomes the lambda's result: false when rough or full matching
                // yields no matrix, true when the composed matrix was applied.
                passDistances = await _asyncAwaitHelper.callFuncAsync(
                    () => {
                        var roughMatrix =
                            MatchingService.PerformRoughMatching(ModelInternal.ClickModel, ModelInternal.AxisOcclusal);
                        
                        if (roughMatrix == null)
                        {
                            return false;
                        }

                        // Divides out the transformation already baked into the mesh. With an
                        // identity already-applied matrix the marker simply gets the rough matrix
                        // R; otherwise MatrixToWorld becomes A⁻¹·R, and combined with A this gives
                        // back R.
                        var alreadyAppliedMatrix = GetAlreadyAppliedMatrixFrom(ModelInternal.MarkerPart);
                        var markerMatrix = alreadyAppliedMatrix.Inverse() * roughMatrix.Value;
                        ModelInternal.MarkerPart.MatrixToWorld = markerMatrix;

                        // Full matching starts from the rough pose set just above and uses the
                        // marker cut ratio; the code treats its result as relative to that pose by
                        // composing it after the rough matrix.
                        matrix = MatchingService.PerformFullMatching(ModelInternal.MarkerPart,
                            ModelInternal.MarkerScan ?? ModelInternal.JawScan, (float) ModelInternal.MarkerCutRatio);
                        if (matrix is not null)
                        {
                            // The factor order is rough times full; matrix products are not
                            // commutative, so swapping them would give a different pose.
                            matrix = roughMatrix.Value * matrix.Value;
                            ApplyMatrix(matrix.Value);
                            return true;
                        }

                        return false;
                    });
                // Old coloring on the scan and marker is cleared after every click-based attempt,
                // before distances may be drawn again.
                VisualizationService.ResetVisualizations(ModelInternal.MarkerScan ?? ModelInternal.JawScan, ModelInternal.MarkerPart);

                // Distances are drawn when the user held Ctrl or the configuration always wants
                // them, limited to the configured maximum distance.
                if (doesUserRequireDistancesDisplayed ||
                    ConfigService.AbutmentMatchingAlwaysShowDistances)
                {
                    VisualizationService.VisualizeDistancesOnScanAndMarker(ConfigService.DistanceVisualizationMaxDistance,
                        ModelInternal.MarkerScan ?? ModelInternal.JawScan, ModelInternal.MarkerPart);
                    IsDistanceMapAvailable = true;
                }

                // Rebuilds rotation widgets for the new support pose; they are added only when the
                // AsyncAwaitHelper is idle and not rejected.
                UpdateLibraryPartRotationHelper();
            }
            
            if (matrix is null)
            {
                // Remove parts and reset model, no visual update required
                ResetModelOnFailedMatching();
                return false;
            }

            // Configure ClickModel and Matrix and redisplay
            ModelInternal.Set(m => m.Matrix, matrix.Value);

            // Only successful click-based matches persist the click model to the tooth; the
            // implant reference path returned earlier without doing so.
            MatchingService.PersistClickModelTo(ModelInternal.Tooth, ModelInternal.ClickModel);

            UpdateMarkerAndSupportVisual();

            // Here matrix is non-null, which happens only when the lambda applied it and returned
            // true.
            return passDistances;
        }

        /// <summary>
        /// Applies one world matrix to every library part and to the Anchor. Each part's own
        /// already-applied mesh matrix is divided out first, and its occlusal axis becomes the
        /// matrix applied to +Z as a direction, normalized.
        /// </summary>
        private void ApplyMatrix(Matrix4 matrix)
        {
            ModelInternal.Tooth.GetPartsOfTypes(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Join(ToothPartType.Anchor))
                            .ForEach(part =>
                            {
                                var alreadyAppliedMatrix = GetAlreadyAppliedMatrixFrom(part);
                                var partMatrix = alreadyAppliedMatrix.Inverse() * matrix;
                                var supportMatrix = matrix.MultDirMatrix(Vec3.AxisZ).GetNormalized();

                                part.MatrixToWorld = partMatrix;
                                part.AxisOcclusal = supportMatrix;
                            });
        }

        #endregion

        #region Commands

        /// <summary>
        /// Handles a click on the scan. It refuses during a support rotation or for a library that
        /// is blocked by regulatory clearance or not installed. Otherwise it clears the
        /// reused-support state, loads marker and support if missing (and reloads them when the
        /// selection equals the tooth's stored configuration), computes the rough matrix from the
        /// click and places the marker there, leaving full matching pending.
        /// </summary>
        public ICommand RoughMatchingCommand => _roughMatchingCommand ??= new RelayCommand(o =>
        {
            // No rough model click entry if currently executing abutment axis rotation
            if (_libraryPartRotationHelper?.RotationOngoing is true)
            {
                IsFullMatchingPending = false;
                return;
            }

            // Notification on attempt to rough match with incompatible library (this is 
            // checked against first in full matching so we need to notify of this at
            // the time of rough matching)
            if (IsSelectedImplantConfigIncompatibleWithRegulatoryMarketSetting)
            {
                UIMessagingService.ShowMessageBox(
                    TranslationService[MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleDescriptionTranslationKey],
                    TranslationService[MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleTitleTranslationKey],
                    PromptOption.Ok, PromptImage.Warning);

                IsFullMatchingPending = false;
                return;
            }
            
            if (ModelInternal.IsProstheticNotInstalled)
            {
                UIMessagingService.ShowMessageBox(
                    TranslationService[MatchingWithUninstalledProstheticImpossibleDescriptionTranslationKey],
                    TranslationService[
                        MatchingWithUninstalledProstheticImpossibleTitleTranslationKey],
                    PromptOption.Ok, PromptImage.Information);

                IsFullMatchingPending = false;
                return;
            }

            
            //Reset matrix, since we will not reuse the transformation of last abutment bottom anymore
            ModelInternal.Set(m => m.SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists, null);
            
            //Care, do not move (Entails that transformation gets set after matching below)
            ModelInternal.Set(m => m.IsMatchedByReusingSupportPosition, false);
            
            UpdateLibraryPartRotationHelper();

            if (ModelInternal.MarkerPart is null)
            {
                AddParts();
                UpdateMarkerAndSupportVisual();
            }

            // For a selection equal to the tooth's stored configuration the parts are reloaded
            // with isRoughMatching set. This forces AddParts even without a click or a reusable
            // transformation and skips the second widget rebuild.
            if (ModelInternal.SelectedImplantConfig is not null &&
                ModelInternal.SelectedImplantConfig.ConfigurationEquals(ModelInternal.Tooth.ImplantConfig, true))
            {
                UpdateMarkerAndSupport(true);
            }

            // Anything to do here? Should not occur
            if (ModelInternal.MarkerPart is null)
            {
                IsFullMatchingPending = false;
                return;
            }

            // Forces full opacity on the marker for the rough placement, whatever the visual
            // update above may have set.
            ModelInternal.MarkerPart.Opacity = 1;

            var clickModel = CastExtension.As<MarkerClickModel>(o);
            // Rough matching uses the click and the model's occlusal axis; a null result leaves
            // the previously stored click untouched.
            var matrix = MatchingService.PerformRoughMatching(clickModel, ModelInternal.AxisOcclusal);

            if (matrix == null)
            {
                // Failed, no rough matching results.
                IsFullMatchingPending = false;
                return;
            }

            // Stored only after rough matching succeeded; full matching later repeats rough
            // matching from this click.
            ModelInternal.ClickModel = clickModel;

            var alreadyAppliedMatrix = GetAlreadyAppliedMatrixFrom(ModelInternal.MarkerPart);
            // Uses the same division by the already-applied matrix as full matching, so the marker
            // appears at the rough pose before full matching runs.
            var markerMatrix = alreadyAppliedMatrix.Inverse() * matrix.Value;
            
            //Set matrix to already applied marker matrix so that visualizer shows marker and here after rough matching
            ModelInternal.MarkerPart.MatrixToWorld = markerMatrix;

            ModelInternal.MarkerPart.IsAddedToViewer = true;
            ModelInternal.MarkerPart.Visible = true;
            
            // Signals that a full match should follow; the next matching attempt or any refusal
            // clears it.
            IsFullMatchingPending = true;
        }, o =>
        {
            // Can-execute: besides the general rough-matching conditions, a non-null click must
            // land on the marker scan when one exists; with only a jaw scan, any clicked object is
            // accepted.
            var clickModel = o as MarkerClickModel;

            return CanPerformRoughMatching &&
                   (clickModel == null /* matches are performed inside the viewer (LookAt), which passes null */||
                    ModelInternal.MarkerScan is null ||
                    clickModel.ClickedObject == ModelInternal.MarkerScan);
        });

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the injected services; nothing touches the model until OnModelLoaded.
        /// </summary>
        public MarkerMatchingViewModel(
            ILoadImplantPartsService LoadPartsService,
            IAbutmentMarkerMatchingConfigService ConfigService,
            IMarkerMatchingService MatchingService,
            IUIMessagingService UIMessagingService,
            IImplantLibraryCompatibilityService ImplantLibraryCompatibilityService,
            ILibraryPartRotationHelperFactoryService LibraryRotationPartHelperFactory,
            IMatchingVisualizationService VisualizationService,
            IProstheticComponentTypeService ProstheticComponentTypeService,
            IKeyboardService KeyboardService,
            ITimerFactoryService TimerFactory,
            ITranslationProvider TranslationService)
        {
            this.LoadPartsService = LoadPartsService;
            this.ConfigService = ConfigService;
            this.MatchingService = MatchingService;
            this.UIMessagingService = UIMessagingService;
            this.ImplantLibraryCompatibilityService = ImplantLibraryCompatibilityService;
            this.LibraryRotationPartHelperFactory = LibraryRotationPartHelperFactory;
            this.VisualizationService = VisualizationService;
            this.ProstheticComponentTypeService = ProstheticComponentTypeService;
            this.KeyboardService = KeyboardService;
            this.TimerFactory = TimerFactory;
            this.TranslationService = TranslationService;
        }

        #endregion

        #region View lifetime

        private ICommand _roughMatchingCommand;
        private AsyncAwaitHelper _asyncAwaitHelper;
        /// <summary>
        /// Typed as object for binding. Any value that is not an AsyncAwaitHelper is stored as
        /// null, which makes both can-execute checks false and makes PerformMatchingAsync throw.
        /// </summary>
        public object AsyncAwaitHelper
        { get => _asyncAwaitHelper;
            set
            {
                if (_asyncAwaitHelper is not null)
                {
                    _asyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                }

                _asyncAwaitHelper = value as AsyncAwaitHelper;
                
                if (_asyncAwaitHelper is not null)
                {
                    // Removing before adding keeps the handler attached exactly once, even if the
                    // same helper is assigned twice.
                    _asyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                    _asyncAwaitHelper.OnIsRunningChanged += AsyncAwaitHelper_OnIsRunningChanged;
                }
            }
        }

        /// <summary>
        /// Rebuilds the rotation widgets whenever the helper starts or stops running, which removes
        /// them while matching runs and restores them afterwards.
        /// </summary>
        private void AsyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            UpdateLibraryPartRotationHelper();
        }

        /// <summary>
        /// Drives FullMatchingCommand's can-execute check and the reused-click notification; its
        /// change is raised by the model's ClickModel listener.
        /// </summary>
        public bool HasClick => ModelInternal.ClickModel is not null;

        /// <summary>
        /// Registers four model listeners (cut ratio, selected configuration, click, matrix) and
        /// creates the rotation helper for the main scene. It reloads the parts unless a matching
        /// result already exists for the tooth's own configuration, then refreshes widgets and
        /// visuals.
        /// </summary>
        protected override void OnModelLoaded()
        {
            // Register parameter update events
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) =>
            {
                // Disposing the pending timer first means a burst of ratio changes restarts the
                // delay, so only the last change within the configured lag triggers matching.
                _matchingTimer?.Dispose();
                // The Ctrl state is sampled when the change happens, not when the timer fires
                // later.
                var doesUserRequireDistancesDisplayed = KeyboardService.IsCtrlPressed;
                // Matching runs after the configured lag; a user break in the callback ends
                // silently, as in the commands.
                _matchingTimer = TimerFactory.CreateTimer(async _ =>
                {
                    try
                    {
                        await PerformMatchingIfInputWasChanged(doesUserRequireDistancesDisplayed);
                    }
                    catch(UserBreakException)
                    {
                        // Aborts silently
                    }
                }, null, ConfigService.TimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching, -1);

                // Wait for user, perform actual matching in asynchron call
                RaisePropertyChanged(nameof(MarkerCutRatio));
            }, nameof(MarkerCutRatio));

            // On a new selection, the handler first offers a rematch-or-cancel choice when the old
            // support transformation could be reused only if the orientations were compatible.
            // Otherwise the parts are reloaded. If the old support transformation can be reused,
            // the support's matrix becomes the model matrix without matching; failing that,
            // matching runs and a notification reports the reused click.
            ModelInternal.RegisterOnPropertyChanged(this, async (o, args) =>
            {
                try
                {
                    // The dialog is shown only when the service says reuse would be possible apart
                    // from orientation; choosing Rematch falls through to the normal reload and
                    // match below.
                    if (MatchingService
                            .CouldExistingAbutmentBottomSupportTransformationBeReusedIfSelectedImplantConfigOrientationWereNotCompatible(
                                ModelInternal) &&
                        HasUserCancelledSelectedImplantConfigMatchingWhenWarnedAboutToothAndSelectedImplantConfigHavingDifferentOrientations())
                    {
                        //Remove any matching, since we user does not want to keep matching anymore
                        RemoveLibraryParts();
                        UpdateLibraryPartRotationHelper();

                        UpdateMarkerScanOpacity();

                        // Cleared last so the model no longer claims a reused position once the
                        // parts are gone.
                        ModelInternal.Set(m => m.IsMatchedByReusingSupportPosition, false);

                        return;
                    }

                    UpdateMarkerAndSupport();

                    // Match as possible
                    if (MatchingService
                        .CanExistingAbutmentBottomSupportTransformationBeReused(ModelInternal))
                    {
                        // Without a support part, for example after AddParts refused an incomplete
                        // configuration, the handler falls through to ordinary matching.
                        var support = ModelInternal.SupportPart;
                        if (support is not null)
                        {
                            // Temporarily adapt matrix and updated visuals
                            ModelInternal.Set(m => m.Matrix, support.MatrixToWorld);
                            // OnModelUnloaded later checks this flag to ask whether the reused
                            // position should be replaced by a rematch.
                            ModelInternal.Set(m => m.IsMatchedByReusingSupportPosition, true);

                            return;
                        }
                    }

                    // passDistances is false for a refused or failed run, so the notification
                    // below then stays hidden.
                    var passDistances = await PerformMatchingIfInputWasChanged(KeyboardService.IsCtrlPressed);

                    // Update visuals depending on previous marker / support visibility in viewer (after matching if matching was required)
                    UpdateMarkerScanOpacity();

                    // Inform user that a click was reused (entails match)
                    if (HasClick && passDistances)
                    {
                        UIMessagingService.SolverenNotificationShow(AutomaticallyMatchInformationTitleTranslationKey,
                            TranslationService.StringFormat(
                                AutomaticallyMatchInformationDescriptionTranslationKey,
                                ModelInternal.Tooth.ToothNumberForDisplay),
                            PromptImage.Information, true);
                    }
                }
                catch(UserBreakException)
                {
                    // Aborts silently
                }
            }, "SelectedImplantConfig");

            // Forwards click changes so bindings on HasClick update.
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) =>
            {
                RaisePropertyChanged(nameof(HasClick));
            }, nameof(MarkerMatchingForToothModel.ClickModel));

            // Each matrix change refreshes the marker scan opacity and the MatchingResultsExist
            // binding.
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) =>
            {
                UpdateMarkerScanOpacity();
                RaisePropertyChanged(nameof(MatchingResultsExist));
            }, "Matrix");

            // Must exist before UpdateMarkerAndSupport below, which rebuilds rotation widgets
            // through it.
            _libraryPartRotationHelper = LibraryRotationPartHelperFactory.Create(ModelInternal.MainScene);

            // The loaded parts are kept only when the selection equals the tooth's configuration
            // and a matrix already exists; in any other case they are removed and reloaded as the
            // reuse, click and reference conditions allow.
            if (ModelInternal.SelectedImplantConfig is null ||
                !ModelInternal.SelectedImplantConfig.ConfigurationEquals(ModelInternal.Tooth.ImplantConfig, false) ||
                !MatchingResultsExist)
            {
                UpdateMarkerAndSupport();
            }

            var markerPart = ModelInternal.MarkerPart;
            if (markerPart is not null)
            {
                // The marker is excluded from mouse collision here, as AddParts also does for
                // newly loaded markers.
                markerPart.IsMouseCollider = MouseColliderState.Disabled;
            }
            
            UpdateLibraryPartRotationHelper();
            UpdateMarkerAndSupportVisual();
            UpdateMarkerScanOpacity();
        }

        /// <summary>
        /// Runs the rematch prompt first, while listeners, parts, helper and rotation helper are
        /// still in place, because a rematch needs them. It then unregisters, clears scan and
        /// marker coloring, detaches widget and mouse-up handlers before disposing the helper,
        /// restores opacities and stops the timer.
        /// </summary>
        protected override void OnModelUnloaded(MarkerMatchingForToothModel oldModel)
        {
            // Notifications if last support position was changed interactively and entails pending spurious changes
            RematchIfPreviousSupportPositionHasBeenReusedAndUserDoesNotWantIt();

            oldModel.UnRegisterPropertyChanged(this);

            VisualizationService.ResetVisualizations(oldModel.MarkerScan ?? oldModel.JawScan);

            // Reset visualization of marker part
            if (oldModel.MarkerPart is not null)
            {
                VisualizationService.ResetVisualizations(oldModel.MarkerPart);
            }

            // Remove rotation helpers if available
            if (_libraryPartRotationHelper is not null)
            {
                _libraryPartRotationHelper.RotationWidgets.ForEach(rotationWidget =>
                    rotationWidget.OnMouseDownObject -= RotationWidget_OnMouseDownObject);
                
                ModelInternal.MainScene.MouseUp -= MainScene_OnMouseUp;
                
                _libraryPartRotationHelper.Dispose();
            }

            // Set to null so later calls to UpdateLibraryPartRotationHelper see no helper.
            _libraryPartRotationHelper = null;
            RestoreOpacitiesFromBackup();

            _matchingTimer?.Dispose();
            _matchingTimer = null;
        }

        /// <summary>
        /// The regulatory check comes before the installation check. Each shows its message and
        /// returns false without matching. The timer is disposed after matching unless a newer one
        /// was scheduled meanwhile.
        /// </summary>
        private async Task<bool> PerformMatchingIfInputWasChanged(bool doesUserRequireDistancesDisplayed)
        {
            // CanPerformMatching also requires a loaded marker part and either a stored click or
            // implant reference matching.
            if (!CanPerformMatching)
            {
                return false; // Nothing to match
            }

            // Last check before matching, user might have changed the prosthetic selection
            if (IsSelectedImplantConfigIncompatibleWithRegulatoryMarketSetting)
            {
                UIMessagingService.ShowMessageBox(
                    TranslationService[MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleDescriptionTranslationKey],
                    TranslationService[MatchingWithProstheticIncompatibleWithRegulatoryMarketSettingImpossibleTitleTranslationKey],
                    PromptOption.Ok, PromptImage.Warning);
                return false;
            }

            // No matching with a prosthetic that is not installed
            if (ModelInternal.IsProstheticNotInstalled)
            {
                UIMessagingService.ShowMessageBox(
                    TranslationService[MatchingWithUninstalledProstheticImpossibleDescriptionTranslationKey],
                    TranslationService[
                        MatchingWithUninstalledProstheticImpossibleTitleTranslationKey],
                    PromptOption.Ok, PromptImage.Information);

                return false;
            }

            // A newer ratio change may replace _matchingTimer during the await; only the timer
            // that was current at the start is disposed, so the newer pending run still fires.
            var timerAtStart = _matchingTimer;
            var passed = await PerformMatchingAsyncIfNothingAlreadyRunning(doesUserRequireDistancesDisplayed);
            if (ReferenceEquals(_matchingTimer, timerAtStart))
            {
                _matchingTimer?.Dispose();
            }

            return passed;
        }

        #endregion

        #region View rendering

        /// <summary>
        /// Removes support, marker and every other library-type part from the tooth, hides them and
        /// clears the model references; parts that are absent are skipped.
        /// </summary>
        private void RemoveLibraryParts()
        {
            var support = ModelInternal.SupportPart;
            if (support is not null)
            {
                ModelInternal.Tooth.RemovePart(support);
                support.IsAddedToViewer = false;
                ModelInternal.Set(m => m.SupportPart, (ToothPart)null);
            }

            var markerPart = ModelInternal.MarkerPart;
            if (markerPart is not null)
            {
                ModelInternal.Tooth.RemovePart(markerPart);
                markerPart.IsAddedToViewer = false;
                ModelInternal.Set(m => m.MarkerPart, (ToothPart)null);
            }

            // Remove any other library part
            ModelInternal.Tooth.GetPartsOfTypes(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary)
                .ForEach(p =>
                {
                    ModelInternal.Tooth.RemovePart(p);
                    p.IsAddedToViewer = false;
                });
        }

        /// <summary>
        /// Always starts from a clean slate. Parts are removed, then reloaded only if an old
        /// support transformation is reusable, a click is stored, implant reference matching is
        /// possible, or isRoughMatching forces it. Widgets are rebuilt after removal and, outside
        /// rough matching, again after loading; finally WPF is asked to requery the can-execute
        /// state of commands.
        /// </summary>
        private void UpdateMarkerAndSupport(bool isRoughMatching = false)
        {
            RemoveLibraryParts();
            UpdateLibraryPartRotationHelper();

            if ((MatchingService.CanExistingAbutmentBottomSupportTransformationBeReused(ModelInternal)
                 || HasClick
                 || MatchingService.CanPerformImplantReferenceMatchingForTooth(ModelInternal.Tooth))                                    
                || isRoughMatching)
            {
                AddParts();
                UpdateMarkerAndSupportVisual();
            }

            // Entails a second slow-down of view update as we also call UpdateLibraryPartRotationHelper
            // during rough matching
            if (!isRoughMatching)
            {
                UpdateLibraryPartRotationHelper();
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Loads the Anchor part as marker and the in-library occlusal support, falling back to a
        /// surface support. If either is missing, the user is warned, both model references are
        /// cleared and the loaded parts are hidden without being added to the tooth. Otherwise both
        /// parts get the service's start matrix if there is one, the support's occlusal axis
        /// follows that matrix's +Z, and both are added to the tooth.
        /// </summary>
        private void AddParts()
        {
            // Only an ImplantConfig instance can be loaded; any other selection returns without
            // touching the model.
            if (!(SelectedImplantConfig is ImplantConfig config))
            {
                return;
            }

            var scene = ModelInternal.MainScene;
            var markerPart = LoadPartsService.LoadImplantPart(config, scene, ToothPartType.Anchor);
            //Occlusal support may also be from the library part or separate
            var supportPart = LoadPartsService.LoadImplantPart(config, scene, ToothPartType.OcclusalSupportInLibrary);
             if (supportPart is null)
             {
                 supportPart =  LoadPartsService.LoadImplantPart(config, scene, ToothPartType.SurfaceSupport);
             }

            if (markerPart is null || supportPart is null)
            {
                UIMessagingService.ShowMessageBox(
                    TranslationService.StringFormat(
                        "AbutmentMarkerMatchingProcessor.ImplantConfigIncomplete",
                        config.DisplayInformationDescriptorForSelectedWithoutKeywords),
                    TranslationService["AbutmentMarkerMatchingProcessor.ImplantConfigIncomplete.Title"],
                    PromptOption.Ok, PromptImage.Warning);

                ModelInternal.Set(m => m.MarkerPart, (ToothPart)null);
                ModelInternal.Set(m => m.SupportPart, (ToothPart)null);

                if (markerPart is not null)
                {
                    markerPart.IsAddedToViewer = false;
                }

                if (supportPart is not null)
                {
                    supportPart.IsAddedToViewer = false;
                }

                return;
            }

            //disable collider
            markerPart.IsMouseCollider = MouseColliderState.Disabled;
            ModelInternal.Set(m => m.MarkerPart, markerPart);
            ModelInternal.Set(m => m.SupportPart, supportPart);

            // The service decides the starting pose of newly loaded parts; without a value they
            // keep the pose the loader gave them.
            var matrix = MatchingService.GetMatrixToApplyToNewlyLoadedParts(ModelInternal);
            if (matrix.HasValue)
            {
                markerPart.MatrixToWorld = matrix.Value;
                supportPart.MatrixToWorld = matrix.Value;

                var supportMatrix = matrix.Value.MultDirMatrix(Vec3.AxisZ).GetNormalized();
                supportPart.AxisOcclusal = supportMatrix;
            }

            var tooth = ModelInternal.Tooth;
            tooth.AddPart(markerPart);
            tooth.AddPart(supportPart);
        }

        /// <summary>
        /// Removes any existing widgets and their handlers. It then adds widgets for the support
        /// only when a support and a selected configuration exist, the connection is not hexagonal,
        /// and the AsyncAwaitHelper is absent or both idle and not rejected.
        /// </summary>
        private void UpdateLibraryPartRotationHelper()
        {
            if (_libraryPartRotationHelper is null)
            {
                UIMessagingService.TraceAssert("_libraryPartRotationHelper is not set");
                return;
            }

            // Reset, re-register checks if state is ok
            if (_libraryPartRotationHelper.RotationWidgets.Count != 0)
            {
                _libraryPartRotationHelper.RotationWidgets.ForEach(rotationWidget =>
                    rotationWidget.OnMouseDownObject -= RotationWidget_OnMouseDownObject);
                ModelInternal.MainScene.MouseUp -= MainScene_OnMouseUp;
                // Remove labels and widgets
                _libraryPartRotationHelper.RemoveRotationWidgets();
            }

            // Nothing to do if there is nothing to register
            var supportPart = ModelInternal.SupportPart;
            if (supportPart is null)
            {
                return;
            }

            var config = ModelInternal.SelectedImplantConfig;

            // Not available / applicable
            if (config is null)
            {
                return;
            }

            var connectionGeometryType = ProstheticComponentTypeService.GetConnectionGeometryType(config);

            if (connectionGeometryType is ConnectionGeometryType.Hexagon)
            {
                return;
            }

            // Skip during rough matching, type information set, but not required
            if (_asyncAwaitHelper == null || !_asyncAwaitHelper.IsRunning && !_asyncAwaitHelper.Rejected)
            {
                // Adds information about rotation ability of library part on:
                // 1.) Feature placements (will show rotation widgets for Z axis)
                // 2.) Additional rotation (will show circular bows w/ labels)
                _libraryPartRotationHelper.AddRotationWidget(supportPart, config, ILibraryPartRotationHelper.RotationMode.Both);
                _libraryPartRotationHelper.RotationWidgets.ForEach(rotationWidget =>
                    rotationWidget.OnMouseDownObject += RotationWidget_OnMouseDownObject);

                supportPart.Visible = true;
            }
        }
        
        /// <summary>
        /// Marker and support get their configured opacities during matching; a null part is passed
        /// on as it is.
        /// </summary>
        private void UpdateMarkerAndSupportVisual()
        {
            UpdatePartVisual(ModelInternal.MarkerPart, ConfigService.MarkerOpacityDuringMatching);
            UpdatePartVisual(ModelInternal.SupportPart, ConfigService.SupportOpacityDuringMatching);
        }

        /// <summary>
        /// A positioned prosthetic makes the marker scan use the transparent opacity, otherwise the
        /// normal one; without a marker scan nothing changes.
        /// </summary>
        private void UpdateMarkerScanOpacity()
        {
            var markerScan = ModelInternal.MarkerScan;

            // Nothing to do
            if (markerScan is null)
            {
                return;
            }

            markerScan.Opacity = ModelInternal.IsProstheticPositioned
                ? ConfigService.MarkerScanOpacityWhenTransparent
                : ConfigService.MarkerScanOpacity;
        }

        /// <summary>
        /// A left-button press on a rotation widget starts a support rotation. Opacities are backed
        /// up once, the scan is capped at the transparent opacity, the marker is hidden with
        /// opacity 0, and a single mouse-up handler is attached.
        /// </summary>
        private void RotationWidget_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Flag ok due to framework requirements + two flags check are not expected
            if (argsMayBeNull.Button != MouseButtons.Left)
            {
                return;
            }

            BackupOpacities();

            var markerScan = ScanPartRequiringOpacityBackupOnSupportRotation;

            if (markerScan is not null)
            {
                // Math.Min never raises the opacity: 0.3 against a transparent value of 0.5 stays
                // 0.3, while 1.0 drops to 0.5.
                markerScan.Opacity =
                    Math.Min(markerScan.Opacity, ConfigService.MarkerScanOpacityWhenTransparent);
            }

            // Make anchor transparent while manipulating abutment axis rotation
            var markerPart = ModelInternal.MarkerPart;

            if (markerPart is not null)
            {
                // NOTE: No models changes allowed or you will break view state
                markerPart.Opacity = 0;
            }

            // Removing first keeps one subscription even if mouse-down fires repeatedly before
            // mouse-up.
            ModelInternal.MainScene.MouseUp -= MainScene_OnMouseUp;
            ModelInternal.MainScene.MouseUp += MainScene_OnMouseUp;
        }

        /// <summary>
        /// Ends a rotation on left-button release. It detaches itself, writes the rotated support's
        /// world matrix into the model, copies the support's MatrixToWorld to all library parts and
        /// restores the backed-up opacities.
        /// </summary>
        private void MainScene_OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            // Flag ok due to framework requirements + two flags check are not expected
            if (args.Button != MouseButtons.Left)
            {
                return;
            }

            ModelInternal.MainScene.MouseUp -= MainScene_OnMouseUp;

            var support = ModelInternal.SupportPart;
            if (support is not null)
            {
                // Undoes the division done when parts were placed: with MatrixToWorld = A⁻¹·M, the
                // product A·(A⁻¹·M) gives back M, which is stored in the model.
                var partMatrix = GetAlreadyAppliedMatrixFrom(support);
                ModelInternal.Set(model => model.Matrix, partMatrix * support.MatrixToWorld);

                // Update rotation of all library parts
                ModelInternal.Tooth.GetAllPartsByType(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary)
                    .ForEach(part => part.MatrixToWorld = support.MatrixToWorld);
                    
            }

            RestoreOpacitiesFromBackup();
        }

        // This provides a hotfix.
        // However, this functionality should be blended in the matrix (MatrixToWorld matrix is incorrect
        // if getter is called directly and not GetMatrix4). However, this is by design and it is expected
        // that using a delta matrix (matrix relative to original matrix will be used instead of modifying
        // the scene graph). As a consequence, all is good when
        // "mypart.Matrix = mypart.Matrix * (currentAlreadyAppliedMatrix.Inverse() * desiredMatrix)" is invoked
        // to apply the transformation.
        private Matrix4 GetAlreadyAppliedMatrixFrom(ToothPart part)
        {
            // The secondary matrix wins over the library matrix; a part with neither yields
            // identity, which makes the inverse-multiply in callers change nothing.
            return part.GetMeshData_Matrix4("ImplantMatrixSecondary") ??
                   part.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity;
        }

        /// <summary>
        /// Clears the model matrix and removes all library parts and widgets after a failed match;
        /// parts come back only when a later selection, load or rough click reloads them.
        /// </summary>
        private void ResetModelOnFailedMatching()
        {
            ModelInternal.Set(model => model.Matrix, null);

            RemoveLibraryParts();
            UpdateLibraryPartRotationHelper();
        }

        /// <summary>
        /// Restores only parts whose type is in the backup, then drops the backup so the next
        /// rotation takes a fresh snapshot; without a backup nothing changes.
        /// </summary>
        private void RestoreOpacitiesFromBackup()
        {
            ToothPartsRequiringOpacityBackupOnSupportRotation.ForEach(RestoreToothPartOpacityFromBackup);
            _opacityBackup = null;
        }

        private void RestoreToothPartOpacityFromBackup(ToothPart toothPart)
        {
            if (_opacityBackup is null || !_opacityBackup.TryGetValue(toothPart.PartType, out var opacity))
            {
                return;
            }

            toothPart.Opacity = opacity;
        }

        /// <summary>
        /// A second mouse-down before mouse-up keeps the first snapshot, which holds the opacities
        /// from before the rotation started.
        /// </summary>
        private void BackupOpacities()
        {
            if (_opacityBackup is not null)
            {
                return;
            }
            
            _opacityBackup = new Dictionary<ToothPartType, double>();

            ToothPartsRequiringOpacityBackupOnSupportRotation
                .ForEach(BackupToothPartOpacity);
        }

        private void BackupToothPartOpacity(ToothPart toothPart)
        {
            // Add throws on a repeated key, so the snapshot expects at most one part per type.
            _opacityBackup?.Add(toothPart.PartType, toothPart.Opacity);
        }

        /// <summary>
        /// Shows the rematch/cancel dialog; only the Cancel index counts as cancel, and any other
        /// result is treated as rematch.
        /// </summary>
        private bool
            HasUserCancelledSelectedImplantConfigMatchingWhenWarnedAboutToothAndSelectedImplantConfigHavingDifferentOrientations()
        {
            var resultIndex = UIMessagingService.MultiMessageBoxShow(
                ImpossibleReuseOfSupportTransformationTitleTranslationKey,
                ImpossibleReuseOfSupportTransformationDescriptionTranslationKey,
                PromptImage.Error,
                new[] { ImpossibleReuseOfSupportTransformationRematchOption, ImpossibleReuseOfSupportTransformationCancelOption});

            return resultIndex == ImpossibleReuseOfSupportTransformationCancelIndex;
        }

        /// <summary>
        /// On unload, runs only when the position came from reusing the old support and a click
        /// exists. It asks how to proceed, using a dialog built from the interchangeability of the
        /// tooth's previous and newly selected configurations. If the user picks that dialog's
        /// realign option, the parts are reloaded and matching runs synchronously; the notification
        /// is shown afterwards whatever the match result.
        /// </summary>
        private void RematchIfPreviousSupportPositionHasBeenReusedAndUserDoesNotWantIt()
        {
            // Nothing to do
            if (!ModelInternal.IsMatchedByReusingSupportPosition || !HasClick)
            {
                return;
            }

            var previousImplantConfig = ModelInternal.Tooth.ImplantConfig;
            var selectedImplantConfig = ModelInternal.SelectedImplantConfig;
            // Should not occur 
            if (previousImplantConfig is null ||
                selectedImplantConfig is null)
            {
                return;
            }

            // The tooth number is prepended, so in the description format index 0 is the tooth and
            // indexes 1 to 8 are the eight parameters built by the record.
            var implantCompatibilityMessageBoxData = ImplantCompatibilityMessageBoxData.From(
                ImplantLibraryCompatibilityService
                    .AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(
                        previousImplantConfig, selectedImplantConfig),
                TranslationService[NotApplicableTranslationKey]);

            var selectedIndex = UIMessagingService.MultiMessageBoxShow(
                implantCompatibilityMessageBoxData.TitleTranslationKey,
                TranslationService.StringFormat(
                    implantCompatibilityMessageBoxData.DescriptionTranslationFormatKey,
                    new object[] { ModelInternal.Tooth.ToothNumberForDisplay }
                        .Concat(implantCompatibilityMessageBoxData.DescriptionParameters)
                        .ToArray()),
                implantCompatibilityMessageBoxData.PromptImage, implantCompatibilityMessageBoxData.Options);

            // Any choice other than the dialog's RematchIndex keeps the reused position and leaves
            // without matching.
            if (selectedIndex != implantCompatibilityMessageBoxData.RematchIndex)
            {
                return;
            }

            UpdateMarkerAndSupport();

            // Asynchronous execution is turned off for this scope so that the unload can block on
            // the matching result.
            using (var asyncAwaitDisable = new AsyncAwaitHelper.TemporaryDisableAsyncEnabled(_asyncAwaitHelper))
            {
                PerformMatchingIfInputWasChanged(KeyboardService.IsCtrlPressed)
                    .GetAwaiter().GetResult();
            }

            UIMessagingService.SolverenNotificationShow(AutomaticallyMatchInformationTitleTranslationKey,
                TranslationService.StringFormat(
                    AutomaticallyMatchInformationDescriptionTranslationKey,
                    ModelInternal.Tooth.ToothNumberForDisplay),
                PromptImage.Information, true);
        }

        #endregion

        #region Helper Properties

        /// <summary>
        /// Rough matching needs a selected configuration, a usable helper, no running full match or
        /// rotation, and a tooth that cannot use implant reference matching.
        /// </summary>
        private bool CanPerformRoughMatching =>
            ImplantConfigIsSelected && _asyncAwaitHelper != null
                                    && !_asyncAwaitHelper.Rejected
                                    && !_fullMatchingRunning
                                    && (!MatchingService.CanPerformImplantReferenceMatchingForTooth(ModelInternal.Tooth))                                    
                                    && _libraryPartRotationHelper?.RotationOngoing is not true;

        /// <summary>
        /// Automatic matching also needs a loaded marker part and either a click or implant
        /// reference matching; unlike rough matching, it accepts teeth that can be
        /// reference-matched.
        /// </summary>
        private bool CanPerformMatching =>
            ImplantConfigIsSelected
            && _asyncAwaitHelper != null
            && !_asyncAwaitHelper.Rejected
            && !_fullMatchingRunning
            && ModelInternal.MarkerPart is not null
            && (HasClick
                || MatchingService.CanPerformImplantReferenceMatchingForTooth(ModelInternal.Tooth))      
            && _libraryPartRotationHelper?.RotationOngoing is not true;

        /// <summary>
        /// No selection counts as compatible; an undetermined clearance (null) defaults to cleared,
        /// so only an explicit false makes this true.
        /// </summary>
        private bool IsSelectedImplantConfigIncompatibleWithRegulatoryMarketSetting
        {
            get
            {
                var selectedImplantConfig = ModelInternal.SelectedImplantConfig;

                if (selectedImplantConfig is null)
                {
                    return false;
                }

                return !ImplantLibraryRegulatoryClearance
                    .LibraryHasRequiredRegulatoryMarketClearance(selectedImplantConfig,
                        ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(true))
                    .GetValueOrDefault(true);
            }
        }
        
        /// <summary>
        /// The scan dimmed during rotation is the marker scan, else the jaw scan; when there is no
        /// marker scan and the tooth uses implant reference matching, there is none.
        /// </summary>
        private ToothPart ScanPartRequiringOpacityBackupOnSupportRotation =>
            ModelInternal.MarkerScan ?? (MatchingService.CanPerformImplantReferenceMatchingForTooth(ModelInternal.Tooth)
                ? null
                : ModelInternal.JawScan);

        /// <summary>
        /// Built anew on each read from the tooth's current library parts, the Anchor and the scan
        /// above, so backup and restore can see different sets if parts change in between.
        /// </summary>
        private List<ToothPart> ToothPartsRequiringOpacityBackupOnSupportRotation
        {
            get
            {
                var backups = ModelInternal.Tooth.GetPartsOfTypes(
                    ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Join(ToothPartType.Anchor)
                );

                if (ScanPartRequiringOpacityBackupOnSupportRotation is not null)
                {
                    backups.Add(ScanPartRequiringOpacityBackupOnSupportRotation);
                }

                return backups;
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Content of the unload dialog, chosen by interchangeability kind; RematchIndex is the
        /// position of the option that triggers a rematch.
        /// </summary>
        internal record ImplantCompatibilityMessageBoxData(
            string TitleTranslationKey,
            string DescriptionTranslationFormatKey,
            string[] DescriptionParameters,
            PromptImage PromptImage,
            IEnumerable<CaptionDescriptionIcon> Options,
            int RematchIndex
        )
        {
            /// <summary>
            /// Separator passed to the descriptor method for both configurations.
            /// </summary>
            private const string DisplayInformationSeparator = " > ";
            /// <summary>
            /// Height keeps up to three decimals and rotation one; for example a height of 1.25
            /// gives "1.25", 2 gives "2", and a rotation of 12.34 gives "12.3".
            /// </summary>
            private const string HeightNumberFormat = "0.###";
            private const string RotationNumberFormat = "0.#";

            /// <summary>
            /// Switches on the runtime type: interchangeable without coordinate transformation gets
            /// the information dialog, undetermined connection compatibility gets the question
            /// dialog, and every other value gets the error dialog.
            /// </summary>
            public static ImplantCompatibilityMessageBoxData From(
                IImplantLibraryInterchangeabilityValue<ImplantConfig> interchangeabilityValue,
                string notApplicableTranslation
            )
            {
                return interchangeabilityValue switch
                {
                    ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<ImplantConfig> =>
                        CreateSwitchedToCompatibleLibraryMessageBoxDataFor(interchangeabilityValue,
                            notApplicableTranslation),
                    ImplantLibraryUndeterminedConnectionCompatibility<ImplantConfig> =>
                        CreateSwitchedToPossiblyIncompatibleLibraryMessageBoxDataFor(interchangeabilityValue,
                            notApplicableTranslation),
                    _ => CreateSwitchedToIncompatibleLibraryMessageBoxDataFor(interchangeabilityValue,
                        notApplicableTranslation)
                };
            }

            /// <summary>
            /// Eight strings, four for Left and then four for Right: descriptor, first connection
            /// ID (or the not-applicable text when the IDs are null or empty), height offset and
            /// rotation offset.
            /// </summary>
            private static string[] CreateDescriptionParametersFrom(
                IImplantLibraryInterchangeabilityValue<ImplantConfig> interchangeabilityValue,
                string notApplicableTranslation)
            {
                return new[]
                {
                    interchangeabilityValue.Left
                        .DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(
                            DisplayInformationSeparator),
                    interchangeabilityValue.Left.SelectedImplantConnectionIDs?.FirstOrDefault() ??
                    notApplicableTranslation,
                    interchangeabilityValue.Left.SelectedReferenceHeightOffset.ToString(HeightNumberFormat),
                    interchangeabilityValue.Left.SelectedReferenceRotationOffset.ToString(RotationNumberFormat),
                    interchangeabilityValue.Right
                        .DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(
                            DisplayInformationSeparator),
                    interchangeabilityValue.Right.SelectedImplantConnectionIDs?.FirstOrDefault() ??
                    notApplicableTranslation,
                    interchangeabilityValue.Right.SelectedReferenceHeightOffset.ToString(HeightNumberFormat),
                    interchangeabilityValue.Right.SelectedReferenceRotationOffset.ToString(RotationNumberFormat)
                };
            }

            /// <summary>
            /// Proceed comes first and Realign second, so RematchIndex is 1 here, unlike the other
            /// two cases where Realign is first.
            /// </summary>
            private static ImplantCompatibilityMessageBoxData
                CreateSwitchedToCompatibleLibraryMessageBoxDataFor(IImplantLibraryInterchangeabilityValue<ImplantConfig>interchangeabilityValue,
                    string notApplicableTranslation)
            {
                return new ImplantCompatibilityMessageBoxData(
                    "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Title",
                    "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Description",
                    CreateDescriptionParametersFrom(interchangeabilityValue, notApplicableTranslation),
                    PromptImage.Information,
                    new[]
                    {
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Proceed.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Proceed.Description",
                            IconKeyword = "AcceptIcon"
                        },
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Realign.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToCompatibleLibrary.Realign.Description",
                            IconKeyword = "DentalProcessors.AbutmentMarkerProcessor.MenuEntry"
                        }
                    },
                    1
                );
            }

            /// <summary>
            /// Error dialog with Realign at index 0 and Ignore at index 1.
            /// </summary>
            private static ImplantCompatibilityMessageBoxData
                CreateSwitchedToIncompatibleLibraryMessageBoxDataFor(IImplantLibraryInterchangeabilityValue<ImplantConfig> interchangeabilityValue,
                    string notApplicableTranslation)
            {
                return new ImplantCompatibilityMessageBoxData(
                    "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Title",
                    "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Description",
                    CreateDescriptionParametersFrom(interchangeabilityValue, notApplicableTranslation),
                    PromptImage.Error,
                    new[]
                    {
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Realign.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Realign.Description",
                            IconKeyword = "DentalProcessors.AbutmentMarkerProcessor.MenuEntry"
                        },
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword = "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Ignore.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToIncompatibleLibrary.Ignore.Description",
                            IconKeyword = "AcceptIcon"
                        }
                    },
                    0
                );
            }

            /// <summary>
            /// Question dialog with Realign at index 0 and Keep at index 1; any other choice keeps
            /// the reused position.
            /// </summary>
            private static ImplantCompatibilityMessageBoxData
                CreateSwitchedToPossiblyIncompatibleLibraryMessageBoxDataFor(IImplantLibraryInterchangeabilityValue<ImplantConfig> interchangeabilityValue,
                    string notApplicableTranslation)
            {
                return new ImplantCompatibilityMessageBoxData(
                    "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Title",
                    "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Description",
                    CreateDescriptionParametersFrom(interchangeabilityValue, notApplicableTranslation),
                    PromptImage.Question,
                    new[]
                    {
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Realign.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Realign.Description",
                            IconKeyword = "DentalProcessors.AbutmentMarkerProcessor.MenuEntry"
                        },
                        new CaptionDescriptionIcon
                        {
                            CaptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Keep.Caption",
                            DescriptionKeyword =
                                "AbutmentMarkerMatchingProcessor.SwitchedToPossiblyIncompatibleLibrary.Keep.Description",
                            IconKeyword = "AcceptIcon"
                        }
                    },
                    0
                );
            }
        }

        #endregion
    }
}
