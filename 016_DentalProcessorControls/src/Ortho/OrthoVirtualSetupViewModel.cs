/*
 * Manages orthodontic intermediate setup steps for a jaw scene and exchanges ALF files with a
 * backend through a lazily created fipos generator. PrepareViewModelForAction restores the stored
 * steps, or adds defaults, and selects the current step. It also hooks mesh and generator events
 * and waits for the generator's backend state, which then decides which ALF types the download
 * combo box offers. Downloading asks for a target path, fetches a stream for the chosen type and
 * copies it to disk. Importing picks a file, sends it to the generator and turns the returned
 * tooth transforms into a new step through AddFiposStep, then switches to it through
 * SetCurrentStep.
 */
using Solveren.Rpc.Restoplan;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utils;
using DentalConfig.Utility;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalProcessorControls.Services;
using DentalServices;
using DentalServices.Application;

namespace DentalProcessorControls.Ortho {
    internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor> {
        /// <summary>
        /// Set to true only while a file import is running and reset in that method's finally
        /// block; it raises a change notification only when the value actually changes.
        /// </summary>
        public bool CancelButtonsShouldBeSwapped {
            get {
                return _cancelButtonsShouldBeSwapped;
            }
            private set {
                if (_cancelButtonsShouldBeSwapped == value)
                    return;
                _cancelButtonsShouldBeSwapped = value;
                RaisePropertyChanged(nameof(CancelButtonsShouldBeSwapped));
            }
        }

        public ICommand AddStepCommand {
            get {
                // A new RelayCommand is built on every get, and it can always execute.
                return new RelayCommand(delegate (object parameter) { this.ExecuteAddStep(); }, (object _) => true);
            }
        }

        public ObservableCollection<IntermediateStep> IntermediateSteps {
            get {
                return _intermediateSteps;
            }
            set {
                // The setter raises no change notification, so bindings only see changes made
                // inside the collection itself.
                _intermediateSteps = value;
            }
        }

        public IntermediateStep CurrentStep {
            get {
                return _currentStep;
            }
            set {
                // Goes through SetCurrentStep with default arguments, so each assignment first
                // saves the outgoing step's movements, and it is silently ignored while
                // _temporaryIgnoreSelectionChanged is set.
                SetCurrentStep(value);
            }
        }
        public AlfFileType AlfFileTypeToDownload {
            get {
                // If the stored type is not among the offered types, the key with the greatest
                // enum value is used instead; this changes the field without raising a
                // notification. When nothing is offered, the stored value is kept.
                if (AlfTypeDownloadComboBox.Count > 0 && !AlfTypeDownloadComboBox.ContainsKey(_fileTypeToDownload))
                    _fileTypeToDownload = AlfTypeDownloadComboBox.Keys.Max();
                return _fileTypeToDownload;
            }
            set {
                _fileTypeToDownload = value;
                RaisePropertyChanged(nameof(AlfFileTypeToDownload));
            }
        }

        public bool DownloadableContentExists => AlfTypeDownloadComboBox.Count > 0;
        public IReadOnlyDictionary<AlfFileType, string> AlfTypeDownloadComboBox {
            get {
                // A new dictionary is built on every get, so bindings are refreshed by raising a
                // notification for this property rather than by editing a shared instance.
                Dictionary<AlfFileType, string> dict = new Dictionary<AlfFileType, string>();
                // If fiPos not already cached return dict immediately, we don't want to trigger fiPos connection check when
                // we only need to fill the ComboBox
                if (FiposGenerator == null || !FiposGenerator.IsValueCreated)
                    return dict;
                OrthoFiposGenerator fiposGenerator = FiposGenerator.Value;
                // Each type is offered once BackendState compares at or above that type's
                // threshold stage, so a later state also passes the checks for stages whose values
                // are lower.
                if (fiposGenerator.BackendState >= OrthoFiposGeneratorBackendState.CreatedSegmentedAlf)
                    dict[AlfFileType.Segmented] = ConfigBase.Translation["Ortho.DownloadAlf.Type.Segmented"];
                if (fiposGenerator.BackendState >= OrthoFiposGeneratorBackendState.CreatedRestorativesAlf)
                    dict[AlfFileType.WithRestoratives] = ConfigBase.Translation["Ortho.DownloadAlf.Type.WithRestoratives"];
                if (fiposGenerator.BackendState >= OrthoFiposGeneratorBackendState.CreatedOrthoFiposAlf)
                    dict[AlfFileType.FiPos] = ConfigBase.Translation["Ortho.DownloadAlf.Type.FiPos"];
                return dict;
            }
        }

        public bool AreRestorativesAvailable {
            get {
                return this._areRestorativesAvailable;
            }
            set {
                // There is no equality check, so every set raises both notifications; the second
                // one is needed because ShowFiposButtonToConsiderRestoratives is derived from this
                // value.
                this._areRestorativesAvailable = value;
                RaisePropertyChanged(nameof(this.AreRestorativesAvailable));
                RaisePropertyChanged(nameof(this.ShowFiposButtonToConsiderRestoratives));
            }
        }

        public bool ShowFiposButtonToConsiderRestoratives => AreRestorativesAvailable && !SolverenOrthoSAFiposFlowOnly;
        /// <summary>
        /// The override setting value 2 hides the restoratives fipos button even when restoratives
        /// exist.
        /// </summary>
        public bool SolverenOrthoSAFiposFlowOnly => ApplicationSettings.SolverenOrthoOverwriteFiposFlow == 2;

        /// <summary>
        /// Attached to the generator's PropertyChanged in PrepareViewModelForAction; only
        /// BackendState changes refresh the combo box contents and the flag that controls its
        /// visibility.
        /// </summary>
        void UpdateDownloadButton(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == nameof(OrthoFiposGenerator.BackendState)) {
                RaisePropertyChanged(nameof(DownloadableContentExists));
                RaisePropertyChanged(nameof(AlfTypeDownloadComboBox));
            }
        }

        public RelayCommandAsync DownloadAlfCommand {
            // Can execute only when a jaw exists and it has a non-empty backend patient id, which
            // is the same guard DownloadAlf applies again at run time.
            get => new RelayCommandAsync(_ => DownloadAlf(this.AlfFileTypeToDownload),
                _ => {
                    var jaw = this.GetJaw();
                    return jaw is not null && jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty();
                });
        }
        public RelayCommandAsync UploadAlfCommand {
            // Always enabled; the import method itself returns early if a fipos generation is
            // already running.
            get => new RelayCommandAsync(_ => QueryToothAlignmentFromFile(),
                        _ => true);
        }

        /// <summary>
        /// Entry point for the user: it validates the jaw, asks for a target path with a default
        /// name from the file name provider, and does nothing if the dialog is cancelled.
        /// </summary>
        async Task DownloadAlf(AlfFileType alfFileType) {
            var jaw = this.GetJaw();
            if (jaw is null || jaw.PatientIdForSolverenOrthoBackend.IsNullOrEmpty())
                return;

            // Without a project directory the dialog only restores its previous directory;
            // otherwise it starts in the project directory.
            var saveFileDialog = string.IsNullOrEmpty(jaw.ProjectDir)
                ? new SaveFileDialog()
                {
                    Filter = AlfFilterString,
                    RestoreDirectory = true,
                }: new SaveFileDialog()
                {
                    Filter = AlfFilterString,
                    InitialDirectory = jaw.ProjectDir,
                };
            saveFileDialog.FileName = _fileNameProvider.CreateDefault(jaw.PatientIdForSolverenOrthoBackend, alfFileType);

            if (!saveFileDialog.ShowDialog())
                return;

            await DownloadAlf(saveFileDialog.FileName, alfFileType);
        }

        async Task DownloadAlf(string filePath, AlfFileType alfFileType) {
            // Maps the combo box type to the backend operation step; any unlisted value falls back
            // to Fipos.
            var typeToDownload = alfFileType switch {
                AlfFileType.Segmented => OperationStep.Segmented,
                AlfFileType.WithRestoratives => OperationStep.Restoratives,
                AlfFileType.FiPos => OperationStep.Fipos,
                _ => OperationStep.Fipos
            };
            var jaw = this.GetJaw();
            // GetOrGenerate may create the id if none exists; here the id is used only in the
            // failure log entry.
            var patientIdForSolverenOrthoBackend = DentalData.PatientId.GetOrGenerate(jaw, PatientIdPurpose.SolverenOrthoBackend).Value;
            var fiposGenerator = FiposGenerator.Value;

            bool errorOccurred = false;
            Stream stream = null;
            try {
                // Passes a default token, so this download cannot be cancelled.
                stream = await fiposGenerator.DownloadAlf(typeToDownload, default, new ServiceRequestReason("Alf Download"));
            }
            catch(Exception ex) {
                errorOccurred = true;
                // The failure is recorded as a session event and then reported to the user by the
                // shared failure branch below.
                ErrorReporting.AddSessionEvent($"OrthoFiposGeneratorDownloadAlf(Status=\"Failed\", " +
                    $"PatientIdForSolverenOrthoBackend=\"{patientIdForSolverenOrthoBackend}\", " +
                    $"Message=\"{ex.Message}\", " +
                    $"AlfType=\"{typeToDownload}\"");
            }
            // A null stream without an exception is reported as the same failure.
            if (stream is null || errorOccurred) {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("Ortho.DownloadAlf.Failure.Message", filePath),
                    ConfigBase.Translation["Ortho.DownloadAlf.Failure.Title"],
                    onlyForCurrentDocumentWindow: true);
                return;
            }

            try {
                // FileMode.Create overwrites an existing file at the chosen path.
                await using var fileStream = File.Open(filePath, FileMode.Create);
                await stream.CopyToAsync(fileStream);
            }
            catch (Exception ex) {
                // An IOException anywhere in the exception chain becomes a user notification; any
                // other exception is rethrown, and the success message is skipped.
                var innerIOException = ExceptionHelper.FindInnerExceptionOfType<IOException>(ex);
                if (innerIOException is not null) {
                    this.ShowErrorNotificationAlfFileAccessFailed(innerIOException, filePath);
                    return;
                }
                throw;
            }

            SolverenNotification.Show(ConfigBase.Translation.StringFormat("Ortho.DownloadAlf.Success.Message", filePath),
                ConfigBase.Translation["Ortho.DownloadAlf.Success.Title"],
                onlyForCurrentDocumentWindow: true);
        }

        /// <summary>
        /// Adds a generated or imported step, applies its per-tooth transforms to the scene and
        /// makes it the current step. It returns the teeth that were actually transformed, and an
        /// empty list tells the caller that nothing was applied.
        /// </summary>
        private List<ToothPart> AddFiposStep(IntermediateStep step, IReadOnlyDictionary<int, Matrix4> fiposTransformations) {
            List<ToothPart> toothParts = m_processor.GetAllPartsToModify(true).Where(x => x.PartType == ToothPartType.Gum).ToList();

            // When gum parts exist, the existing steps are stored into mesh data and the backups
            // are synchronised both before and after refreshing positions, so the gum state before
            // the new transforms is captured.
            if (toothParts.Count > 0) {
                _dataManager.StoreStepsInMeshData(IntermediateSteps);
                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(toothParts);
                toothParts.ForEach((x) => x.RefreshPositions());
                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(toothParts);
            }

            // The synchronizer and the draw-suppression lock stay active until the method returns,
            // so all the changes below happen under both.
            using var synchronizer = new BackupUpcomingChangesSynchronizer(toothParts);
            using var delay = new Scene().GetSuppressDrawLock();

            List<ToothPart> transformedTeeth = ApplyFiposResults(fiposTransformations);

            IntermediateSteps.Add(step);

            LastGeneratedIntermediateStepId = step.Guid;
            ClearProcessorUsed();
            // The new step is recorded as the last generated one and the applied scene positions
            // are written into it for both jaws before it is selected.
            ApplyTransformations();
            UpdateStepInfo(step, JawType.Both);

            if (ApplicationSettings.SolverenOrthoFiposProcessorResultsAreReadOnly)
                step.IsReadOnly = true;
            // Passes false so the previously current step is not re-saved from a scene that
            // already shows the applied results.
            SetCurrentStep(step, false, true);

            // Queried again so the final store and backup cover the gum parts as they are after
            // the step switch and gingiva update.
            toothParts = m_processor.GetAllPartsToModify(true).Where(x => x.PartType == ToothPartType.Gum).ToList();

            _dataManager.StoreStepsInMeshData(IntermediateSteps);
            ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(toothParts);

            UpdateAcceptButtonState();

            return transformedTeeth;
        }

        private async Task QueryToothAlignmentFromFile() {
            var jaw = this.GetJaw();
            OrthoFiposGenerator fiposGenerator = FiposGenerator.Value;

            // Tool windows are closed and the selection is cleared before the file is chosen, so
            // nothing stays tied to the step that was displayed before the import.
            CloseAllAdditionalToolWindows();
            // If the files is imported there could be a mismatch with the IntermediateStep which is currently being displayed and selected
            ClearSelection();

            string alfFilePath = GetAlfFilePathToImport();
            // The running-generation check happens only after the file has been chosen, so the
            // user may still see the file dialog.
            if (alfFilePath is null || fiposGenerator.IsFiposGenerationRunning)
                return;

            // Captured before the import starts and later stored as the new step's CreationTime.
            DateTime timeWhenStarted = DateTime.UtcNow;
            Tuple<IJaw, FiposResult> fiposResult;
            try
            {
                UpdateAcceptButtonState(OrthoVirtualSetupViewModel.AcceptButtonState.OkAcceptNext);
                await using (var fileStream = File.OpenRead(alfFilePath))
                {
                    // A fresh token source is stored in the field so that the cancel button,
                    // swapped in below, can reach this run.
                    this._FiposGeneratorCancellationTokenSource = new CancellationTokenSource();
                    AsyncAwaitHelper.AsyncSettings.ShowBusyControlWhileRunning = true;
                    AsyncAwaitHelper.AsyncSettings.EnableAccept = false;
                    AsyncAwaitHelper.AsyncSettings.EnableCancel = true;
                    CancelButtonsShouldBeSwapped = true;
                    AsyncAwaitHelper.ResetWatchDogNowAfterEverythingStoppedAfterCancellation();

                    var reason = new ServiceRequestReason("OrthoVirtualSetupProcessor.AddStepFromFiposGenerator");
                    var operationTask = fiposGenerator.GetFiposFromFile(fileStream, AsyncAwaitHelper.WatchDog, _FiposGeneratorCancellationTokenSource.Token, reason);
                
                    // Awaited through the helper with the watchdog so the busy control and
                    // cancellation apply; the result may be null.
                    fiposResult = await AsyncAwaitHelper.AddExternalTaskAndAwait(
                                operationTask,
                                true,
                                _FiposGeneratorCancellationTokenSource,
                                AsyncAwaitHelper.WatchDog);
                }
            }
            catch(Exception ex) {
                // IO failures, for example a locked or missing file, become a notification and end
                // the import; other exceptions are rethrown.
                var innerIOException = ExceptionHelper.FindInnerExceptionOfType<IOException>(ex);
                if (innerIOException is not null) {
                    this.ShowErrorNotificationAlfFileAccessFailed(innerIOException, alfFilePath);
                    return;
                }
                throw;                
            }
            finally
            {
                // Runs on success, on the IO-failure return and on a rethrow alike, restoring the
                // accept button and the cancel button order.
                UpdateAcceptButtonState();
                CancelButtonsShouldBeSwapped = false;
            }

            // A missing result or missing fipos data ends the import without a message.
            if (fiposResult?.Item2 is null)
                return;

            LastFiposGeneratorStep = FiposGeneratorStep.AddStepFromFile;

            SolverenNotification.Show(ConfigBase.Translation.StringFormat("Ortho.FiPosFromFile.FileLoaded.Message", alfFilePath),
                ConfigBase.Translation["Ortho.FiPosFromFile.FileLoaded.Title"],
                onlyForCurrentDocumentWindow: true);

            var initialStep = _intermediateSteps.FirstOrDefault(step => step.IsInitialSetup == true);
            // Copies the returned tooth transforms into a new dictionary keyed by tooth number,
            // the key type AddFiposStep expects.
            var loadedTransforms = fiposResult.Item2.ToothTransforms.Select(transformationForTooth => (transformationForTooth.Key, transformationForTooth.Value)).ToDictionary(transformationForTooth => transformationForTooth.Key, transformationForTooth => transformationForTooth.Value);

            // A MinStageCount of 0 is stored as null, and null distance or constraint lists become
            // empty lists.
            var newStep = new IntermediateStep() {
                Name = IntermediateStep.ImportedFilesStepNameKeyword,
                CreationTime = timeWhenStarted,
                DaliVersion = fiposResult.Item2.DaliVersion,
                MinStageCount = fiposResult.Item2.MinStageCount != 0 ? fiposResult.Item2.MinStageCount : null,
                FileOrigin = alfFilePath,
                InterdentalDistances = fiposResult.Item2.InterdentalDistances ?? new List<InterdentalDistance>(),
                Constraints = fiposResult.Item2.Constraints ?? new List<ConstraintInfo>(),
                FiPosRequestId = fiposResult.Item2.RequestId,
            };

            var processedTeeth = AddFiposStep(newStep, loadedTransforms);
            // The step has already been added at this point; a count of zero only changes the
            // session event and the notification to an error.
            if (processedTeeth.Count is 0) {
                ErrorReporting.AddSessionEvent(
                    $"OrthoFiposGeneratorBeginFiposFinishedButApplyOrthoFiposFromServiceFailed(" +
                    $"PatientIdForSolverenOrthoBackend=\"{jaw.PatientIdForSolverenOrthoBackend}\""
                );
                SolverenNotification.Show(
                    message: ConfigBase.Translation.StringFormat(
                        "DentalServices.OrthoFiposGenerator.FinishedOrthoFiposButApplyOrthoFiposFromServiceFailed.Information",
                        jaw.PatientIdForSolverenOrthoBackend
                    ),
                    title: ConfigBase.Translation[
                        "DentalServices.OrthoFiposGenerator.FinishedOrthoFiposButApplyOrthoFiposFromServiceFailed.Title"
                    ],
                    messageBoxImage: MessageBoxImage.Error,
                    onlyForCurrentDocumentWindow: true
                );
            }
            else {
                ErrorReporting.AddSessionEvent(
                    $"OrthoFiposGeneratorBeginFiposFinishedButApplyOrthoFiposAppliedForTeeth(" +
                    $"PatientIdForSolverenOrthoBackend=\"{jaw.PatientIdForSolverenOrthoBackend}\", " +
                    $"Teeth=\"{ToothList.ToothNumbersForFileNames(processedTeeth.Select(x => x.Tooth), true)}\")")
                    ;
                SolverenNotification.Show(
                    message: ConfigBase.Translation.StringFormat(
                        "DentalServices.OrthoFiposGenerator.FinishedOrthoFiposAndAppliedToScene.Information",
                        jaw.PatientIdForSolverenOrthoBackend,
                        ToothList.ToothNumbersForFileNames(processedTeeth.Select(x => x.Tooth), true)
                    ),
                    title: ConfigBase.Translation[
                        "DentalServices.OrthoFiposGenerator.FinishedOrthoFiposAndAppliedToScene.Title"
                    ],
                    messageBoxImage: MessageBoxImage.Information,
                    onlyForCurrentDocumentWindow: true
                );
            }
        }

        private void ShowErrorNotificationAlfFileAccessFailed(IOException ioException, string alfFilePath) {
            string ioExceptionMessage = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ioException);
            // If the technical message already contains the path, the variant without a separate
            // path is used so the path is not shown twice.
            SolverenNotification.Show(ioExceptionMessage.Contains(alfFilePath) ?
                ConfigBase.Translation.StringFormat("Ortho.FiPosFromFile.FileInaccessible.MessageWithFilePathInTechnicalDetails", ioExceptionMessage) :
                ConfigBase.Translation.StringFormat("Ortho.FiPosFromFile.FileInaccessible.MessageIncludingFilePath", alfFilePath, ioExceptionMessage),
                ConfigBase.Translation["Ortho.FiPosFromFile.FileInaccessible.Title"],
                MessageBoxImage.Error, onlyForCurrentDocumentWindow: true);
        }

        /// <summary>
        /// Returns the ALF file to import, or null when the user cancels.
        /// </summary>
        private string GetAlfFilePathToImport() {
            var jaw = this.GetJaw();
            string projectDirectory = jaw.ProjectDir;
            // Automatic lookup runs only when its setting is on and a project directory exists.
            // Files in that directory whose names contain the patient id fragment and end in .alf
            // are kept if the provider accepts them for automatic import.
            if (ApplicationSettings.SolverenOrthoAutomaticFiposImport && !string.IsNullOrEmpty(projectDirectory)) { // Check for empty to prevent weird exceptions when asking for C:\\*.alf
                string patientId = _fileNameProvider.PatientIdForFileName(jaw.PatientIdForSolverenOrthoBackend);
                List<string> possibleAlfFileToImport = Directory.EnumerateFiles(projectDirectory, $"*{patientId}*.alf")
                    .Where(_fileNameProvider.IsNameForAutomaticImport).ToList();
                // With two or more matches, the user is told and picks a file in the project
                // directory with the approved filter first; cancelling here returns null without
                // falling back to the general dialog.
                if (possibleAlfFileToImport.Count > 1) {
                    SolverenNotification.Show(ConfigBase.Translation["Ortho.FiPosFromFile.MultipleFiles.Message"],
                        ConfigBase.Translation["Ortho.FiPosFromFile.MultipleFiles.Title"],
                        onlyForCurrentDocumentWindow: true);
                    string userSelection;
                    if (OpenFileWithFilter("Approved ALF files (*approved*.alf)|*approved*.alf|ALF files (*.alf)|*.alf", out userSelection, projectDirectory))
                        return userSelection;
                    else
                        return null;
                }
                else if (possibleAlfFileToImport.Count == 1) {
                    // Exactly one match is returned without any dialog.
                    return possibleAlfFileToImport.First();
                }
            }
            // With no match, or with automatic import off, the general dialog opens with the plain
            // ALF filter first.
            if (OpenFileWithFilter("ALF files (*.alf)|*.alf|Approved ALF files (*approved*.alf)|*approved*.alf", out string alfFilePath))
                return alfFilePath;
            return null;
        }

        /// <summary>
        /// Returns false and changes nothing while selection changes are being ignored; otherwise
        /// it returns true.
        /// </summary>
        private bool SetCurrentStep(IntermediateStep step, bool updatePreviousStepToAvoidLosingItsMovement = true, bool forceStepChangeEvent = false) {
            if (_temporaryIgnoreSelectionChanged)
                return false;

            // Before leaving a step, the scene transforms are applied and written back into that
            // step, unless it is the initial setup or read-only; a null IsInitialSetup or
            // IsReadOnly counts as false here.
            if (_currentStep is not null && updatePreviousStepToAvoidLosingItsMovement) {
                ApplyTransformations();
                if (_currentStep.IsInitialSetup != true && _currentStep.IsReadOnly != true)
                    UpdateStepInfo(_currentStep);
            }

            ClearSelection();

            _currentStep = step;
            // A null step is rejected with an exception after the selection has already been
            // cleared and the field set to null.
            if (_currentStep is null)
                throw new ArgumentNullException($"{nameof(_currentStep)} should always be set");

            // The new step's stored positions are put back into the scene before bindings are
            // notified.
            _currentStep.RestorePositions();
            RaisePropertyChanged(nameof(this.CurrentStep));
            RaisePropertyChanged(nameof(this.IsRemoveCurrentStepEnabled));

            ShowMovedTeethNotification();

            // Gingiva is updated for each jaw being changed, so Both triggers the update twice,
            // once with false and once with true.
            if (this.CurrentJawToChange == JawType.Both || this.CurrentJawToChange == JawType.Upper)
                this.UpdateGingiva(false);

            if (this.CurrentJawToChange == JawType.Both || this.CurrentJawToChange == JawType.Lower)
                this.UpdateGingiva(true);

            IntermediateStepDetailsViewModel?.LoadData(_currentStep);
            return true;
        }

        /// <summary>
        /// Must complete before the view is used: it loads steps, selects the current one, wires
        /// events and waits for the generator's backend state.
        /// </summary>
        public async Task PrepareViewModelForAction() {
            var jaw = this.GetJaw();
            var scene = this.GetScene();

            scene.OnMouseDownObject += OnSceneMouseDownObject;

            // Any align control from a previous run is disposed and dropped.
            if (_alignControl is not null) {
                _alignControl.Dispose();
                _alignControl = null;
            }

            var segmentedTeethInJaw = GetSegmentedTeethInJaw();
            // Restored steps are appended to the existing collection; default steps are added only
            // if the collection stays empty.
            var stepsInJaw = _dataManager.RestoreStepsFromMeshData(segmentedTeethInJaw);
            if (stepsInJaw is not null) {
                foreach (var item in stepsInJaw)
                    IntermediateSteps.Add(item);
            }

            if (IntermediateSteps.Count == 0)
                AddDefaultSteps();

            // Reselects the step whose Guid matches the jaw's stored step id, otherwise the last
            // step.
            CurrentStep = IntermediateSteps.FirstOrDefault(step => step.Guid.Equals(jaw.OrthoData.IntermediateStepGuid))
                ?? IntermediateSteps.Last();

            foreach (Tooth tooth in this.m_processor.ApplicableTeeth) {
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart is not null) {
                    // Removing the handler before adding it keeps repeated calls from subscribing
                    // twice; the generator handler below follows the same pattern.
                    toothPart.OnMeshChanged -= p_OnMeshChanged;
                    toothPart.OnMeshChanged += p_OnMeshChanged;
                }
            }

            var watchDog = AsyncAwaitHelper.WatchDog;
            var cancellationTokenSource = new CancellationTokenSource();
            // Stored in the field so cancelling can stop the backend state update.
            _FiposGeneratorCancellationTokenSource = cancellationTokenSource;
            var cancellationToken = _FiposGeneratorCancellationTokenSource.Token;
            var generator = FiposGenerator.Value;
            var patientIdForSolverenOrthoBackend = DentalData.PatientId.GetOrGenerate(jaw, PatientIdPurpose.SolverenOrthoBackend).Value;

            generator.PropertyChanged -= UpdateDownloadButton;
            generator.PropertyChanged += UpdateDownloadButton;

            var operationTask = generator.UpdateBackendState(cancellationToken, new ServiceRequestReason("OrthoVirtualSetupProcessorControl.Initialization"));
            try
            {
                // The accept button state is held only while the update runs, and the finally
                // block restores it even if the wait throws.
                UpdateAcceptButtonState(AcceptButtonState.OkAcceptNext);
                await AsyncAwaitHelper.AddExternalTaskAndAwait(operationTask, true, _FiposGeneratorCancellationTokenSource, watchDog);
            }
            finally
            {
                UpdateAcceptButtonState();
            }

            ShowMovedTeethNotification();

            // Restoratives count as available when the scene element provider returns at least one
            // prioritized tooth part for the jaw.
            this.AreRestorativesAvailable = _sceneElementProvider.GetPrioritizedToothParts(jaw).Count > 0;
        }

        /// <summary>
        /// Does nothing without a processor; "?" is shown when there is no current step.
        /// </summary>
        private void ShowMovedTeethNotification() {
            if (m_processor is null)
                return;

            ShowMovedTeethNotification(m_processor.ApplicableTeeth, this.Title, _currentStep?.NameForDisplay ?? "?");
        }

    }
}
