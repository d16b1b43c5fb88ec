/*
 * Builds and drives the report step of the smile design wizard. The constructor restores saved
 * report settings (orientation, paper, theme, logos, display toggles and report selections),
 * clamps or replaces out-of-range values, and then builds the content lists. Activate clears the
 * validity flags and can upload restorative feedback to the cloud backend. It then compares the
 * last uploaded geometry hash with the current parts to set IsPlanningIDCurrent, restores the
 * intermediate ortho step and schedules an automatic preview. AfterActivated subscribes to video
 * events and starts a preview update, Deactivate cancels screenshot creation, and AfterDeactivated
 * unsubscribes, saves settings and cleans up.
 */
#nullable disable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Ioc;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalData.Midas;
using DentalData.Utils;
using DentalProcessorControls.MidasProcessorControl.Services;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessors.Models.Interface.SmileDesign;
using DentalServices;
using DentalServices.Application;
using welnodor.Maintenance;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Extensions.DependencyInjection;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalGUIHelper;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using DentalBaseDotNet;
using static DentalConfig.SolverenMessageBox;



namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Part types used for report measurements. The constructor replaces them with the
        /// ortho-plan restorative models when the session includes ortho plans and the jaw holds
        /// such parts.
        /// </summary>
        private DentalData.ToothPartTypeCollection _measurementsPartTypeCollection = ToothPartTypeCollection.RestorativePartsUsedForSmileCreatorReport;
        /// <summary>
        /// Fallback logo height. The constructor also uses 45 whenever a saved value is below 40.
        /// </summary>
        private int _logoHeight = 45;
        /// <summary>
        /// Nullable report selections. Values read from settings may be null when a key is missing.
        /// </summary>
        public bool? _isSmileCreatorReportSelected = false;
        public bool? _isOrthoPatientReportSelected = false;
        public bool? _isOrthoDoctorReportSelected = false;
        /// <summary>
        /// Looked up once, when the instance is created.
        /// </summary>
        private string _waitingDescriptionText = ConfigBase.Translation["SmileDesign.PleaseWait.Description"];
        private int _watermarkFontSize = 320;
        private Thickness _watermarkMargins = new Thickness(0, 100, 0, 0);
        /// <summary>
        /// Saved settings store an index into this array, so the order decides which size a stored
        /// index restores. Index 0 (A4) is the default when no settings file exists, and the two
        /// slide sizes turn off orientation editing.
        /// </summary>
        public PaperSize[] PaperSizes { get; } = new PaperSize[]
        {
            PaperSettings.A4,
            PaperSettings.Letter,
            PaperSettings.Slide16_9,
            PaperSettings.Slide4_3
        };

        /// <summary>
        /// Saved settings store an index into this array. Index 0 (NarrowMargin) is the default
        /// when no settings file exists.
        /// </summary>
        public PaperMargin[] PaperMargins { get; } = new PaperMargin[]
        {
            PaperSettings.NarrowMargin,
            PaperSettings.NormalMargin
        };

        /// <summary>
        /// Set again from the constructor argument, so the application setting is only the initial
        /// value.
        /// </summary>
        public bool SmileDesignGenerateReportAutomatically =
         DentalData.Config.ApplicationSettings.SmileDesignGenerateReportAutomatically;

        /// <summary>
        /// The icons directory and file name are joined by plain concatenation, with no separator
        /// added.
        /// </summary>
        private string _darkLogoDefaultPath =
            DentalData.Config.ApplicationSettings.IconsDir + DentalData.Config.ApplicationSettings.SmileDesignLogoDefaultFileNameDark;

        private string _lightLogoDefaultPath =
            DentalData.Config.ApplicationSettings.IconsDir + DentalData.Config.ApplicationSettings.SmileDesignLogoDefaultFileNameLight;

        /// <summary>
        /// Resolved from the DependencyLocator when the instance is created. The internal setter
        /// allows another instance to be assigned.
        /// </summary>
        internal ISmileVidConfigService SmileVidConfigService { get; set; } =
                    (ISmileVidConfigService)
                    DependencyLocator
                    .GetDependency<ISmileVidConfigService>();

        /// <summary>
        /// IsLoading stays true while the settings are applied, and the finally block clears it
        /// even if loading throws.
        /// </summary>
        public ReportPageViewModel(bool smileDesignGenerateReportAutomatically)
        {
            IsLoading = true;

            try
            {
                SmileDesignGenerateReportAutomatically = smileDesignGenerateReportAutomatically;

                // Created only once. Being cancelable lets a running preview update be stopped.
                if (UpdateAllPreviewsControl == null)
                {
                    UpdateAllPreviewsControl = new AsyncAwaitHelperControl();
                    UpdateAllPreviewsControl.CanBeCanceled = true;
                }

                // The collection switches only if treatment plan options exist, ortho plans are
                // included (an unset value counts as false) and at least one ortho-plan
                // restorative part is present.
                if (_model.Jaw.TreatmentPlanOptions != null)
                {
                    if (_model.Jaw.TreatmentPlanOptions.InteractiveSessionIncludeOrthoPlans.GetValueOrDefault(false))
                    {
                        if (_model.Jaw.AllParts.Any(t => ToothPartTypeCollection.OrthoPlanRestorativeToothModels.Contains(t.PartType)))
                        {
                            _measurementsPartTypeCollection = ToothPartTypeCollection.OrthoPlanRestorativeToothModels;
                        }
                    }
                }

                // Without a settings file, the else branch applies fixed defaults and the other
                // fields keep their initializers.
                SmileDesignUserSettingsContext userSettingsContext = new SmileDesignUserSettingsContext(_configFileName);
                if (userSettingsContext.HasConfigurationFile)
                {
                    userSettingsContext.Load();

                    // A stored 0 means horizontal. Any other value means vertical.
                    _selectedOrientation = userSettingsContext.GetInt("SelectedOrientation") == 0 ? Orientation.Horizontal : Orientation.Vertical;
                    // The saved index is clamped to [0, Length-1]. With two margins, a saved 5
                    // gives Min(1, 5) = 1 (NormalMargin) and a saved -3 gives Max(0, -3) = 0
                    // (NarrowMargin).
                    _selectedPaperMargin = PaperMargins[Math.Max(0,Math.Min(PaperMargins.Length -1 ,userSettingsContext.GetInt("SelectedPaperMarginIndex")))];
                    _selectedPaperSize = PaperSizes[Math.Max(0, Math.Min(PaperSizes.Length - 1, userSettingsContext.GetInt("SelectedPaperSizeIndex")))];
                    // The theme is stored as the enum's integer value.
                    _selectedTheme = (Theme)userSettingsContext.GetInt("SelectedThemeIndex");
                    // A missing or empty saved logo path falls back to the default icon path for
                    // that theme.
                    _lightLogoPath = userSettingsContext.Get("LightLogoPath").IsNullOrEmpty() ? _lightLogoDefaultPath : userSettingsContext.Get("LightLogoPath");
                    _darkLogoPath = userSettingsContext.Get("DarkLogoPath").IsNullOrEmpty() ? _darkLogoDefaultPath : userSettingsContext.Get("DarkLogoPath");
                    // Saved heights below 40 become 45. For example, 30 gives 45 and 60 stays 60.
                    _logoHeight = (userSettingsContext.GetInt("LogoHeight") < 40) ? 45 : userSettingsContext.GetInt("LogoHeight");
                    // Missing toggles default to showing overview images, both color maps and the
                    // patient TML statistics. The doctor TML statistics default to hidden.
                    _showImagesOnOverview = userSettingsContext.GetNullableBool("ShowImagesOnOverview").GetValueOrDefault(true);
                    _showOcclusalColorMapDoctorReport = userSettingsContext.GetNullableBool("ShowOcclusalColorMapDoctorReport").GetValueOrDefault(true);
                    _showOcclusalColorMapPatientReport = userSettingsContext.GetNullableBool("ShowOcclusalColorMapPatientReport").GetValueOrDefault(true);
                    _showTMLStatisticsPatientVeneers = userSettingsContext.GetNullableBool("ShowTMLStatisticsPatientVeneers").GetValueOrDefault(true);
                    _showTMLStatisticsPatientCrowns = userSettingsContext.GetNullableBool("ShowTMLStatisticsPatientCrowns").GetValueOrDefault(true);
                    // The doctor flags are read from keys without "Doctor" in the name, so
                    // renaming these keys would lose saved values.
                    _showTMLStatisticsDoctorVeneers = userSettingsContext.GetNullableBool("ShowTMLStatisticsVeneers").GetValueOrDefault(false);
                    _showTMLStatisticsDoctorCrowns = userSettingsContext.GetNullableBool("ShowTMLStatisticsCrowns").GetValueOrDefault(false);

                    // Only the selections for the current report mode are restored, and they go
                    // through the property setters rather than the backing fields.
                    if (!IncludeOrthoReport)
                    {
                        IsSmileCreatorReportSelected = userSettingsContext.GetNullableBool("IsSmileCreatorReportSelected");
                    }
                    else
                    {
                        IsOrthoPatientReportSelected = userSettingsContext.GetNullableBool("IsOrthoPatientReportSelected");
                        IsOrthoDoctorReportSelected = userSettingsContext.GetNullableBool("IsOrthoDoctorReportSelected");
                    }
                }
                else
                {
                    // Defaults without a settings file: vertical orientation, first margin, first
                    // paper size and light theme.
                    _selectedOrientation = Orientation.Vertical;
                    _selectedPaperMargin = PaperMargins[0];
                    _selectedPaperSize = PaperSizes[0];
                    _selectedTheme = Theme.Light;
                }

                // CreateContentLists reads the saved content items itself, so it does not depend
                // on the fields set above.
                CreateContentLists();

                // Slide formats have a fixed orientation, so orientation can only be edited for
                // non-slide sizes. Sizes are compared by Name.
                _isOrientationEditable = _selectedPaperSize.Name != PaperSettings.Slide16_9.Name
                                         && _selectedPaperSize.Name != PaperSettings.Slide4_3.Name;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /*
           Overrided method from GUIStepViewModelBase that gets called,
           when the current GUIStepViewModelBase class "activated" status turns from
           true to false.
       */
        public override void Deactivate()
        {
            // Running screenshot creation is cancelled before base deactivation. The generator may
            // not exist yet.
            _contentGenerator?.CancelCreateScreenshots();
            base.Deactivate();
        }

        /*
            Overrided method from GUIStepViewModelBase that gets called from
            main parent class DentalProcessorViewModel,
            as soon the current instance gets deactivated after another step instance
            is activated.
        */
        public override void AfterDeactivated()
        {
            base.AfterDeactivated();

            // Matches the subscription in AfterActivated, so an inactive step no longer receives
            // video events from the jaw.
            _model.Jaw.OnSmileVideoGeneratedVideoDataAdded -= OnSmileVideoGeneratedVideoDataAdded;

            // The current selections are saved first, then Cleanup runs, and finally the pages and
            // report generation are reset.
            SaveSettings();
            Cleanup();

            CleanupPagesAndResetReportGeneration();
        }

        public override async Task Activate()
        {
            // Both flags are cleared for this activation. AfterActivated sets
            // _AfterActivatedOccured back to true.
            _isCleanedUp = false;
            _AfterActivatedOccured = false;

            await base.Activate();

            //Main activation code
            if (_model.Jaw.AllPartsOfTypes(ToothPartTypeCollection.OrthoPlanRestorativeToothModels).Any())
            {
                // When ortho-plan restorative parts exist, this makes sure a restorative plan
                // exists, possibly asking the user with the main window as owner. No new plan is
                // forced and editing the plan ID is allowed.
                OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(
                    jaw: _model.Jaw,
                    teeth: _model.Jaw.Teeth,
                    toothOfInterest: null,
                    owner: _model.MainWindow,
                    forceNewPlan: false,
                    hideRapidCEDerivedFrom: false,
                    allowEditingPlanId: true,
                    dontCreateNewPlanIfDerivedFromLocalIsCorrect: false,
                    onPlanIdInput: null);

            }

            // Content lists are rebuilt from the saved settings on every activation.
            CreateContentLists();

            // Clearing these flags makes content, ortho content and common data count as invalid
            // after each activation, and the print/export popup starts closed.
            IsContentValid = false;
            IsOrthoContentValid = false;
            IsCommonDataValid = false;
            IsPrintAndExportPopupOpen = false;

            // Uploads only in ortho mode with automatic restorative feedback enabled. It is
            // awaited, so it finishes before the planning ID check below.
            if ((DentalData.Config.ApplicationSettings.SolverenOrthoMode) &&
                 (DentalData.Config.ApplicationSettings.SolverenOrthoEnableAutomaticUploadOfRestorativeFeedback))
            {
                await SubmitRestorativesToCloudBackend();
            }

            // When submitting restorations is not enabled, the planning ID counts as current
            // without a hash comparison.
            IsPlanningIDCurrent = !_model.IsSubmitRestorationsEnabled;

            // The hash comparison runs only when settings exist and
            // ForceSubmitObjectsToCloudBackend is explicitly false.
            if (!IsPlanningIDCurrent && // nobody told us that the current step is up to date
                _model.Jaw.smileDesignSettings != null &&
                _model.Jaw.smileDesignSettings.ForceSubmitObjectsToCloudBackend == false)
            {
                // Compares the hash list stored at the last backend upload with a freshly built
                // list for the same submission parts. The result is keyed by "MismatchedParts" and
                // "ChangedParts".
                var result = DentalData.Utils.MeshGeometryHashWithMatrixForToothPartList.CompareSortedMeshGeometryHashWithMatrixLists(_model.Jaw.smileDesignSettings.SolverenOrthoLastBackendUploadHash, GenerateMeshGeometryHashWithMatrixList("SubmitObjectsToCloudBackend"));
                // Each listed part gets its own notification. One changed part gives one
                // notification and leaves IsPlanningIDCurrent false. The planning ID becomes
                // current only when both lists are empty.
                if (result["MismatchedParts"].Count > 0 || result["ChangedParts"].Count > 0)
                {
                    foreach (var mismatchedPart in result["MismatchedParts"])
                    {
                        var title = ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.MissmatchedParts.Title"];
                        SolverenNotification.Show(mismatchedPart, title, true);
                    }
                    foreach (var changedPart in result["ChangedParts"])
                    {
                        var title = ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.ChangedParts.Title"];
                        var message = ConfigBase.Translation.StringFormat(ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.ChangedParts"], changedPart);
                        SolverenNotification.Show(message, title, true);
                    }
                }
                else
                {
                    IsPlanningIDCurrent = true;
                }
            }

            _model.CalculateMouthShadingSettings();

            // Steps are restored from the same parts used for the cloud submission. The current
            // step is the one whose Guid matches the jaw's intermediate step, or null if none
            // matches.
            var steps = new DataManager().RestoreStepsFromMeshData(SmileDesignUtils.GetToothPartsForSubmitObjectsToCloudBackend(_model.Jaw));
            _currentStep = steps.FirstOrDefault(step => step.Guid.Equals(_model.Jaw.OrthoData.IntermediateStepGuid));
            // IsPlanningReadyForCompletion depends on _currentStep and IsPlanningIDCurrent, which
            // were just set, so the view is told to re-read it.
            RaisePropertyChanged("IsPlanningReadyForCompletion");


            // The timer is created and its Tick handler attached only once per instance, so
            // repeated activations do not stack handlers. The interval comes from the application
            // setting in milliseconds.
            if (_updateDebounceTimer == null)
            {
                _updateDebounceTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(DentalData.Config.ApplicationSettings.SmileDesignGenerateReportAutomaticallyDelayMS),
                };
                _updateDebounceTimer.Tick += UpdateDebounceTimer_Tick;
            }

            // An automatic preview is scheduled only while the step is active and automatic
            // generation is on.
            if (IsActive && SmileDesignGenerateReportAutomatically)
            {
                UpdateSelectedPreviewFireAndForget_ScheduleUpdate(false);
            }
        }

        private async Task GenerateRealisticRenderedImages()
        {
            // The reason string tags this request for the service and its error reporting.
            ServiceRequestReason serviceRequestReason = new ServiceRequestReason("SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck");

            await GenerateRealisticPreviewImagesWithErrorCheck(serviceRequestReason, true, null);
        }

        /// <summary>
        /// Generate a list of tuples from the tooth parts submitted to the cloud backend with the hash value of the geometry and a matrix
        /// </summary>
        private List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> GenerateMeshGeometryHashWithMatrixList(string reason)
        {
            // Returns default (null) when the model or jaw is missing.
            var jaw = _model?.Jaw;
            if (jaw == null)
            {
                return default;
            }

            var parts = SmileDesignUtils.GetToothPartsForSubmitObjectsToCloudBackend(jaw);
            // A session event records the reason and a summary of the parts before hashing.
            ErrorReporting.AddSessionEvent($"SmileDesignPhotoService.GeneratingHashString(Reason=\"{reason}\", Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(parts)}");

            // The list is sorted, which the comparison in Activate works on.
            return MeshGeometryHashWithMatrixForToothPartList.GetSortedMeshGeometryHashWithMatrixListForToothPartList(parts);
        }



        //The readonly property for the view
        public bool IsPlanningReadyForCompletion
        {
            // False while the planning ID is current. Otherwise it follows the readiness of the
            // current step, and a missing step counts as not ready.
            get
            {
                return IsPlanningIDCurrent ? false : (_currentStep?.IsReadyForPlanning ?? false);
            }
        }

        public bool CopyIdToClipboardAvailable
        {
            // Needs a planning ID and a patient ID string with at least one character. The
            // property pattern rejects both null and empty strings.
            get
            {
                var jaw = _model.Jaw;
                return jaw?.PlanningId != null && jaw.PatientIdForSolverenOrthoBackend is string { Length: > 0 };
            }
        }

        /// <summary>
        /// Shown when the ortho report is included or the application runs in ortho mode.
        /// </summary>
        public bool CopyIdToClipboardVisible => IncludeOrthoReport || ApplicationSettings.SolverenOrthoMode;

        /// <summary>
        /// Shows an SolverenMessageBox informing the user
        /// </summary>
        /// <returns>Returns true, if the execution can be started - Returns false and shows a SolverenMEssageBox otherwise</returns>
        public bool CheckIfSubmitRestorativesCanBeExecuted(bool showErrorMessageBox)
        {
            // An empty problem key means nothing blocks submission. Otherwise the result is false,
            // whether or not the message box is shown.
            string problem = CheckIfSubmitRestorativesCanBeExecutedForProblems(out string captionTranslationKey);
            if (problem.IsNullOrEmpty())
            {
                return true;
            }

            if (showErrorMessageBox)
            {
                SolverenMessageBox.Show(
                    ConfigBase.Translation[problem],
                    ConfigBase.Translation[captionTranslationKey],
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Error);
            }

            return false;
        }

        /// <summary>
        /// The same check with the caption key discarded.
        /// </summary>
        private string CheckIfSubmitRestorativesCanBeExecutedForProblems()
        {
            return CheckIfSubmitRestorativesCanBeExecutedForProblems(out _);
        }
        private string CheckIfSubmitRestorativesCanBeExecutedForProblems(out String captionTranslationKey)
        {
            // Starts with no problem and the generic caption. The only check is that a current
            // step exists and is ready for planning.
            string problem = "";
            captionTranslationKey = "SolverenOrthoCaseCannotBeFinishedDueToProblem.Generic.Title";

            if (_currentStep?.IsReadyForPlanning != true)
            {
                problem = "SmileDesign.Report.SubmitRestorativesToCloudBackendOrtho.NoToothAlignment.Message";
                captionTranslationKey = "SmileDesign.Report.SubmitRestorativesToCloudBackendOrtho.NoToothAlignment.Title";
                return problem;
            }

            return problem;
        }

        private void CopyIdToClipboard()
        {
            try
            {
                var jaw = _model.Jaw;
                // Nothing is copied when a patient ID or planning ID is missing.
                if (CopyIdToClipboardAvailable)
                {
                    // The text has two lines joined by "\n": the patient ID, then an ID labelled
                    // by the planning ID type. Ortho IDs are labelled as a simulation ID and smile
                    // design IDs as a planning ID. Any other type throws, which the catch below
                    // turns into a notification and a session event.
                    string[] lines =
                    {
                        ConfigBase.Translation.StringFormat("SmileDesign.Report.CopyIdToClipboard.PatientId", jaw.PatientIdForSolverenOrthoBackend),
                        jaw.PlanningId switch
                        {
                            PlanningIdOrtho => ConfigBase.Translation.StringFormat("SmileDesign.Report.CopyIdToClipboard.SimulationId", jaw.PlanningId),
                            PlanningIdSmileDesign => ConfigBase.Translation.StringFormat("SmileDesign.Report.CopyIdToClipboard.PlanningId", jaw.PlanningId),
                            _ => throw new ArgumentException()
                        }
                    };

                    ClipboardHelper.SetClipboardText(string.Join("\n", lines));
                }
            }
            catch (Exception exception)
            {
                SolverenNotification.Show(
                    "SmileDesign.Report.CopyIdToClipboard.Failed.Message",
                    "SmileDesign.Report.CopyIdToClipboard.Failed.Title",
                    MessageBoxImage.Asterisk);
                ErrorReporting.AddSessionEvent($"SmileCreator.ReportPageViewModel.CopyIdToClipboard.Error(Exception={exception.Message})");
            }
        }

        private async Task SubmitRestorativesToCloudBackend()
        {
            try
            {
                ErrorReporting.AddSessionEvent($"SmileCreator.SubmitRestorativesToCloudBackend");
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"SmileCreator.SubmitRestorativesToCloudBackend");
                ServiceRequestReason serviceRequestReason = new ServiceRequestReason("SmileCreator.ReportPageViewModel.Activate.SubmitRestorativesToCloudBackend");

                // When advanced functions are allowed, the upload is skipped. The skip is logged
                // and shown to the user.
                if (ApplicationSettings.SolverenOrthoModeAdvancedFunctionsAllowed)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitRestorativesToCloudBackend.Failed.AdvancedFunctionsActivated", false, serviceRequestReason: serviceRequestReason.ToSessionEventString());
                    SolverenNotification.Show(
                        "SmileDesign.Report.SubmitRestoratives.Skipped.Notification.Message",
                        "SmileDesign.Report.SubmitRestoratives.Skipped.Notification.Title",
                        MessageBoxImage.Asterisk);
                    return;
                }

                // Gets or generates the patient ID for the jaw before the backend is created.
                var patientId = PatientId.GetOrGenerate(_model.Jaw).Value;
                var backend = new OrthoFiposGenerator(jaw: _model.Jaw, scene: _model.Scene, patientId: patientId);
                // Refreshes the backend state. The state is then compared by enum order, and
                // anything below Initialized ends the upload with a logged event.
                await backend.UpdateBackendState(CancellationToken.None, serviceRequestReason);

                if (backend.BackendState < OrthoFiposGeneratorBackendState.Initialized)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.ReportPageViewModel.Activate.SubmitRestorativesToCloudBackend.Failed.FiposStepNotDone", false, serviceRequestReason: serviceRequestReason.ToSessionEventString());
                    return;
                }

                var elementProvider = new SceneElementProvider();

                // Prioritized parts may be null.
                var parts = elementProvider.GetPrioritizedToothParts(_model.Jaw);

                // The using scope covers sanitization and the upload. The backup object is
                // disposed when the upload finishes or throws.
                using (new FeatureLabelBackupList(parts?.ToList()))
                {
                    // Making sure that we always have a "sanitized version of the parts"
                    var sanitizationService = new SanitizationService();

                    if (parts != null)
                    {
                        // Gingiva assignment runs only when parts exist. Axis estimation below is
                        // called with the parts as they are.
                        sanitizationService.EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(_model.Jaw, parts);
                    }

                    sanitizationService.EstimateAxesIfNotSet(_model.Jaw, parts);
                    ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitRestorativesToCloudBackend", false, serviceRequestReason: serviceRequestReason.ToSessionEventString());
                    // Uploads with an empty case name, a new watchdog and no cancellation token.
                    await backend.UploadRestorativeFeedBackAsync(jaw: _model.Jaw, parts: parts, caseName: "", operationWatchDog: new AsyncOperationWatchDog(), runWithoutUserInteraction: false, CancellationToken.None, serviceRequestReason: serviceRequestReason);
                    ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitRestorativesToCloudBackend.Ended", false, serviceRequestReason: serviceRequestReason.ToSessionEventString());
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"SmileCreator.SubmitRestorativesToCloudBackend.Ended");
                }
            }
            catch (Exception ex)
            {
                // Every error is logged and none is rethrown, so Activate goes on after a failed
                // upload. Cancellation-like errors are only logged, while others are reported
                // through HandleException.
                ErrorReporting.AddSessionEvent($"SmileCreator.ReportPageViewModel.SubmitRestorativesToCloudBackend.Error(Exception={ex.Message})");
                if (!ex.IsOperationCancelledExceptionOrSimilarCause())
                {
                    ErrorReporting.HandleException(new Exception("SmileCreator.ReportPageViewModel.SubmitRestorativesToCloudBackend.Error", ex));
                }
            }
        }

        /// <summary>
        /// Navigation can be prohibited, page by page. Default is, to allow it. 
        /// This function wil ask the current page of we are allowed to leave it - And
        /// navigation will only start, if this function results with "true"
        /// </summary>
        bool IsAllowedToGoBackOrNext()
        {
            // Without a content generator, navigation is always allowed.
            return _contentGenerator == null ? true : _contentGenerator.IsAllowedToGoBackOrNext();
        }

        public override Task AfterActivated()
        {
            // Removing the handler before adding it keeps a single subscription when
            // AfterActivated runs more than once.
            _model.Jaw.OnSmileVideoGeneratedVideoDataAdded -= OnSmileVideoGeneratedVideoDataAdded;
            _model.Jaw.OnSmileVideoGeneratedVideoDataAdded += OnSmileVideoGeneratedVideoDataAdded;

            // The model is deep-copied into the generator before the preview update uses it.
            _contentGenerator?.DeepCopySmileDesign(_model);
            // Started without awaiting, so AfterActivated returns while the preview updates.
            UpdateSelectedPreviewFireAndForget(false);

            _AfterActivatedOccured = true;

            return base.AfterActivated();
        }

        public void CreateContentLists()
        {
            // The settings file is read again. If it does not exist, the context is used without
            // loading.
            var userSettingsContext = new SmileDesignUserSettingsContext(_configFileName);
            if(userSettingsContext.HasConfigurationFile)
            {
                userSettingsContext.Load();
            }
            IEnumerable<string> contentItemsSCR = new List<string>();
            IEnumerable<string> contentOrthoPatientItems = new List<string>();
            IEnumerable<string> contentOrthoDoctorItems = new List<string>();

            // Smile creator mode restores only its own content list.
            if (IncludeOrthoReport is false)
            {
                contentItemsSCR = userSettingsContext.GetStringEnumerable("SelectedContentItems");
                // The list is first built with its defaults. Items are then unchecked when no
                // saved entry contains their Name as a substring, so a saved "Overview Images"
                // keeps an element named "Overview". If nothing was saved, the defaults stay as
                // built.
                CreateContentList();
                //Backwards compatibility when we loaded the last user behaviour 
                if(contentItemsSCR != null && contentItemsSCR.Any())
                {
                    foreach(var element in ContentListSmileCreatorReport)
                    {
                        if(!contentItemsSCR.Any(x => x.Contains(element.Name)))
                        {
                            element.IsChecked = false;
                        }
                    }
                }

            }
            else
            {
                // Ortho mode restores the patient and doctor lists separately.
                contentOrthoPatientItems = userSettingsContext.GetStringEnumerable("SelectedContentOrthoPatientItems");
                contentOrthoDoctorItems = userSettingsContext.GetStringEnumerable("SelectedContentOrthoDoctorItems");
                CreateContentListOrthoReport();

                //Backwards compatibility when we loaded the last user behaviour 
                if (contentOrthoPatientItems != null && contentOrthoPatientItems.Any())
                {
                    foreach (var element in ContentListOrthoPatientReport)
                    {
                        if (!contentOrthoPatientItems.Any(x => x.Contains(element.Name)))
                        {
                            element.IsChecked = false;
                        }
                    }
                }
                else
                {
                    // Unlike smile creator mode, an empty or missing saved patient list unchecks
                    // every patient item.
                    foreach (var element in ContentListOrthoPatientReport)
                    {
                        element.IsChecked = false;
                    }
                }
                //Backwards compatibility when we loaded the last user behaviour 
                if (contentOrthoDoctorItems != null && contentOrthoDoctorItems.Any())
                {
                    foreach (var element in ContentListOrthoDoctorReport)
                    {
                        if (!contentOrthoDoctorItems.Any(x => x.Contains(element.Name)))
                        {
                            element.IsChecked = false;
                        }
                    }
                }
                else
                {
                    // An empty or missing saved doctor list likewise unchecks every doctor item.
                    foreach (var element in ContentListOrthoDoctorReport)
                    {
                        element.IsChecked = false;
                    }
                }
            }
        }
    }
}
