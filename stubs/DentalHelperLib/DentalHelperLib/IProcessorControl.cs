// Stand-in for the CAD host's DentalHelperLib.IProcessorControl, the base of every processor control.
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;

namespace DentalHelperLib
{
    public class IProcessorControl : ProcessorViewBase, IDisposable, IHotkeyHandler, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            RaisePropertyChanged((property.Body as System.Linq.Expressions.MemberExpression)?.Member.Name);
        }

        // The host shows the text in the notification bar over the viewer; here it is a notification under its id.
        public void Notify(INotificationOverViewerViewModelBar.NotificationOverViewerSeverity severity, string notificationId, string text)
            => DentalGUIHelper.SolverenNotification.Show(text, null, notificationId, false);

        // The resource of the control (or of its parents or the application) under the key, if it is a T.
        public T Resource<T>(string key) where T : class => TryFindResource(key) as T;

        // Whether the host shows the control within its implant planning mode.
        public bool IsImplantPlanningMode { get; set; }

        // Whether the control runs without being shown (another control drives it).
        public bool IsHiddenProcessorControlMode { get; set; }

        // Whether Dispose clears the visibility and transparency backups this control postponed.
        public bool ClearPostponedVisibilityAndTransparencyBackupsShallBeCalledInDispose { get; set; } = true;

        // Whether the host shows a Skip button instead of Next for this step.
        public bool SkipButtonIsVisibleInsteadOfNextButton { get; set; }

        // Whether the host ends the step because the user clicked Accept or Next (null: not known).
        public bool? TerminationBecauseUserClickedAcceptOrNext { get; set; }

        // Set once Cleanup has run.
        public bool CleanupDidRunSoNeverReuseThisProcessorControl { get; private set; }

        // Set once the control was disposed.
        public bool BaseWasDisposed { get; protected set; }

        protected override void Dispose(bool disposing)
        {
            BaseWasDisposed = true;
            base.Dispose(disposing);
        }

        // An info balloon of the control: the host shows the short text with the full one; kept with the notifications here.
        public void ShowInfoBalloon(DentalGUIHelper.ToolTipImageType image, string shortMessage, string fullMessage, bool addEvenIfAlreadyInfoBalloons = false)
        {
            DentalGUIHelper.SolverenNotification.Show(fullMessage, shortMessage, System.Windows.MessageBoxImage.Information, false);
        }

        // Whether the cloud backend may be used now for the teeth: enabled, not forbidden and online.
        public Task<bool?> PrepareCloudConnection(string requestReason, IEnumerable<Tooth> teeth, bool forceCheckConnection, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, System.Windows.Window dentalCADWindow, AsyncAwaitHelper asyncAwaitHelper)
            => Task.FromResult<bool?>(DentalData.Config.ApplicationSettings.CloudBackendEnabled && !DentalData.Config.ApplicationSettings.CloudBackendForbidden && DentalServices.DentalServiceFactory.IsBackendOnline);

        // Whether closing the host accepts (true) or rejects (false) this step.
        public bool DefautAcceptOrRejectActionOnClose { get; set; }

        public bool DistanceToAntagonistTemporarilyDisabled { get; private set; }

        public void TemporaryDisableDistanceToAntagonist(bool disable)
        {
            DistanceToAntagonistTemporarilyDisabled = disable;
        }

        public DentalGUIHelper.OnlineHelpButton OnlineHelpButton { get; set; }

        // The touch-screen buttons of the host window; there is no touch screen here.
        public void UpdateTouchScreenButtonToCustomStates() { }

        // The host asks whether to reject; no dialog can be shown here, so the reject goes ahead.
        public bool ShowAskForRejectQuestionNow() => true;

        public bool AskForReject() => true;

        // Whether the host skips its save-scene prompt after this step.
        public virtual bool DisableSaveScenePrompt { get; protected set; }

        // Whether the wizard step before this one had the save scene prompt switched off.
        public bool DisableSaveScenePromptWasEnabledInPreviousWizardStep { get; set; }

        // Set by controls that show their own accept/cancel buttons.
        protected bool m_HasOwnButtonGUI;

        // What the host does once this step is accepted: close the program, or leave the wizard.
        public bool CloseSoftwareAfterThisProcessor { get; set; }
        public bool AbortWizardAfterThisProcessor { get; set; }

        // Set where the host needs blocking calls instead of awaiting (its plug-in threads).
        public bool AvoidUsingAwait { get; set; }

        public static ITranslationProvider Translation => ConfigBase.Translation;

        // Whether the application runs as the CAM product (set by the host).
        public static bool IsCAMSoftware { get; set; }

        // The translation key of the wizard's Next button text while the control customizes it; null for the default.
        public string WizardNextLabelIsCustomizedWithKey { get; set; }

        // The factory that created the control; it creates the processors and controls the control embeds.
        public DentalProcessors.ProcessorFactory ProcessorFactory { get; set; }

        public virtual string OnlineHelpKeyword { get; set; }

        // Whether the host hides the control's window while the step runs.
        public virtual bool HideControlWindowDuringExecution => false;

        // Grays out the parts that the freeform brush does not work on.
        public bool FreeformGrayOut { get; private set; }

        public void EnableFreeformGrayOut(bool enable)
        {
            FreeformGrayOut = enable;
        }

        public void DisableFreeformGrayOut()
        {
            FreeformGrayOut = false;
        }

        // Shows the teeth's common value of the parameter; teeth that differ leave the slider empty.
        public void ConfigureValueSliderFromParam(List<Tooth> teeth, ConstructionParam param, DentalGUIHelper.ValueSlider slider)
        {
            slider.Value = IProcessor.GetCombinedParameterForTeeth(teeth, param);
        }

        public void ConfigureValueSliderFromParam(List<Tooth> teeth, ConstructionParam param, DentalGUIHelper.ValueSlider slider, bool notify)
        {
            slider.Value = IProcessor.GetCombinedParameterForTeeth(teeth, param);
        }

        // With applyValueFromConstructionParameter the slider takes the parameter's value; the range is the host's.
        public void ConfigureValueSliderFromParam(List<Tooth> teeth, ConstructionParam param, DentalGUIHelper.ValueSlider slider, bool applyValueFromConstructionParameter = true, bool notify = true)
        {
            if (applyValueFromConstructionParameter)
                slider.Value = IProcessor.GetCombinedParameterForTeeth(teeth, param);
        }

        public static void ConfigureValueSliderFromParam(List<Tooth> teeth, ConstructionParam param, DentalGUIHelper.ValueSlider slider, IProcessor processor = null, bool notify = true)
        {
            slider.Value = IProcessor.GetCombinedParameterForTeeth(teeth, param);
        }

        public virtual string Title { get; set; }

        public virtual bool AcceptEnabled { get; set; } = true;

        // Set when the step is finished, so the host moves on.
        public bool Terminated { get; set; }

        public virtual bool RejectEnabled { get; set; } = true;

        public bool IsInsideWizard { get; set; }

        // Set while the main window closes.
        public bool IsMainWindowClosingGoingOn { get; set; }

        // The processor of the wizard step that ran before this one.
        public IProcessor WizardPreviouslyExecutedProcessor { get; set; }

        // While set, the user cannot change the tooth selection of the jaw.
        public bool ToothSelectionDisabled
        {
            get => GetJaw()?.ToothSelectionDisabled ?? false;
            set
            {
                var jaw = GetJaw();
                if (jaw != null)
                    jaw.ToothSelectionDisabled = value;
            }
        }

        // Whether the host shows the tool tip of the control's header and its hot keys button.
        public bool HeaderToolTipEnabled { get; set; }

        public bool HotKeysButtonEnabled { get; set; }

        // Parts of the type stop taking mouse hits; their state is saved first so that it can be restored.
        public void DisableMouseColliderForType(ToothPartType type)
        {
            foreach (var part in JawParts().Where(p => p.PartType == type).ToList())
            {
                SaveTransparencyAndMouseColliderFlag(part, false);
                part.IsMouseCollider = MouseColliderState.Disabled;
            }
        }

        // Before an existing processor is attached again; the host's hooks of the old one are not kept here.
        public void PrepareReattach(IProcessor processor)
        {
        }

        // The stand-in scene works in millimetres, so no conversion is made.
        public static double Mm2Pix(double mm) => mm;

        // The host's selection state of the control; none is kept here.
        public void ResetSelected()
        {
        }

        // Puts back the transparency, mouse collider and visibility states the control saved.
        public virtual void Cleanup()
        {
            CleanupDidRunSoNeverReuseThisProcessorControl = true;
            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
        }

        // Whether the host passes no mouse clicks in the scene to this control.
        public virtual bool IgnoreMouseClicks { get; set; }

        // Objects the host never passes clicks on to this control.
        public virtual bool NeverAllowClicksToThisObject(ViewerObject obj)
        {
            return false;
        }

        // The host element showing this control (a ControlHostDialog sets itself).
        public object IProcessorControlHostExternal { get; set; }

        // The host's touch screen buttons; none are shown here.
        public void UpdateTouchScreenButtonToCustomStates(bool visible, string acceptText, string rejectText = null, bool acceptHidden = false, bool rejectHidden = false)
        {
        }

        // With a third button's text.
        public void UpdateTouchScreenButtonToCustomStates(bool visible, string acceptText, string rejectText, string thirdText, bool thirdHidden)
        {
        }

        public bool IsInControlHostDialog => IProcessorControlHostExternal is ControlHostDialog;

        // The watchdog of the running step, through which it can be cancelled.
        public AsyncOperationWatchDog WatchDog => AsyncAwaitHelper?.WatchDog;

        // The opacity of the parts a control edits.
        public virtual double OpacityForEditing { get; set; } = 1.0;

        // The parts the processor works on, hidden ones included.
        public List<ViewerObject> CurrentlyAffectedPartsIncludingInvisible => Processor?.GetAllPartsToModify(false).Cast<ViewerObject>().ToList() ?? new List<ViewerObject>();

        public Scene Scene => GetScene();

        // The host that shows the control (a dialog, a tool window or the wizard).
        public object ProcessorControlHost { get; set; }

        // Set by the host when it is about to end the step.
        public bool TerminationPending { get; set; }

        // Keeps the parts' opacities before the step changes them.
        public void SaveCurrentTransluencyForPrepareProcessorWhereNeeded() => SaveTransparencyAndMouseColliderFlag();

        // Hides the helper objects of other processors while this one runs and returns them; the stand-in tracks none.
        public List<ViewerObject> HideAllProcessorRelatedVisObjects() => new List<ViewerObject>();

        // forceAutoSave: saved even without changes; the file name starts with the prefix.
        public Task<bool> AutoSaveSceneToProjectDirForProcessorAsync(bool forceAutoSave, bool saveToothFacesAfterSceneToProjectDirEvenIfHasNoChanges, string fileNamePrefix, bool showErrors = true)
            => AutoSaveSceneToProjectDirForProcessorAsync(true, showErrors);

        // Set while preparing: the host goes on to the next step as soon as the control is prepared.
        public bool AutoNextAfterPrepare { get; set; }

        // Shows the error the processor reported, if any; true when an error was shown.
        public bool? ShowProcessorExceptionErrors()
        {
            ToothProcessorException exception = Processor?.ProcessorException;
            if (exception == null || !exception.Error)
                return false;
            exception.ShowToothProcessorErrorToUser(true, Title, Title);
            return true;
        }

        // Raised by the host before it launches another processor; a handler may cancel the launch.
        public static event ProcessorLaunchCheckPossibilityHandler ProcessorLaunchCheckPossibility;

        public static bool CheckProcessorLaunchPossibility(object sender, ProcessorArgs args)
        {
            bool cancel = false;
            if (!args.IgnoreProcessorLaunchCheckPossibility)
                ProcessorLaunchCheckPossibility?.Invoke(sender, args, ref cancel);
            return !cancel;
        }

        public System.Windows.Window ProcessorControlHostWindow => System.Windows.Window.GetWindow(this);

        // The part types shown while this control is open.
        public virtual ToothPartTypeCollection DefaultVisibleToothParts => new ToothPartTypeCollection();

        public virtual ToothPartTypeCollection DefaultInvisibleToothParts => new ToothPartTypeCollection();

        // The jaw whose parts are shown while this control is open.
        public virtual JawType DefaultJawTypeForVisibleToothParts => JawType.Both;

        public virtual Dictionary<ToothPartType, double> DefaultOpacitiesToothParts => new Dictionary<ToothPartType, double>();

        public virtual List<Type> DefaultVisibleViewerObjects => new List<Type>();

        public virtual List<Type> DefaultInvisibleViewerObjects => new List<Type>();

        // The host moves the hint box to its place in the window; nothing is laid out here.
        public void SetHintPosition()
        {
        }

        public virtual Dictionary<ToothPartType, MouseColliderState> DefaultMouseColliderStatesToothParts => new Dictionary<ToothPartType, MouseColliderState>();

        public virtual bool AllowSaveSceneInCurrentState => true;

        // Whether the wizard steps back by itself when the processor is attached again (held).
        public bool AutoBackAfterReattach { get; set; }

        // The state the wizard puts the step's processor in (held).
        public DentalProcessors.ProcessorState State { get; private set; }

        public void SetState(DentalProcessors.ProcessorState state, bool notify) => State = state;

        // Lets the host's auto importer look for new files; the importer is the host's, nothing is looked for here.
        public void AutoImporterTriggerChecks(bool showNotification = true)
        {
        }

        // The host's auto importer hands the control the files that arrived for the project; the base does nothing with them.
        public virtual void OnAutoImporterFilesArrived(List<AutoImporter.FoundFileInfo> files)
        {
        }

        public virtual void PrepareControlAction()
        {
        }

        // Older hosts prepared the control with callbacks for OK and abort.
        protected virtual Task PrepareControlAction(Action<object> onOK, Action<object> onAbort) => Task.CompletedTask;

        // Older hosts asked the control to accept through this.
        protected virtual Task<bool> OnAcceptAsync() => Task.FromResult(true);

        public virtual Task PrepareControlActionAsync()
        {
            PrepareControlAction();
            return Task.CompletedTask;
        }

        public virtual void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
        }

        public virtual Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            ReattachExistingProcessor(processor);
            return Task.CompletedTask;
        }

        public virtual bool Accept()
        {
            return true;
        }

        public virtual Task<bool> AcceptAsync()
        {
            bool accepted = Accept();
            if (accepted)
                OnStatusChanged?.Invoke(this, new ProcessorStatusChangedEventArgs());
            return Task.FromResult(accepted);
        }

        public virtual bool Reject()
        {
            return true;
        }

        public virtual Task<bool> RejectAsync()
        {
            bool rejected = Reject();
            if (rejected)
                OnStatusChanged?.Invoke(this, new ProcessorStatusChangedEventArgs());
            return Task.FromResult(rejected);
        }

        public delegate void StatusChangedEventHandler(object sender, ProcessorStatusChangedEventArgs e);

        // Raised when the step ends (accepted or rejected) for a host that embeds the control itself.
        public event StatusChangedEventHandler OnStatusChanged;

        // The page shown while the step is busy.
        public DentalServices.Motorized3DScanner.IBusyControl BusyControl { get; set; }

        // The processor is disposed with the control.
        public bool AutoDisposeProcessorOnControlDispose { get; set; }


        // The step's parts start with the default visibilities.
        public void SetInitialPartVisibility() => ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();

        // Parts of the default visible types are shown opaque, all other parts are hidden.
        public void ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates()
        {
            var visible = DefaultVisibleToothParts;
            foreach (var part in JawParts())
            {
                part.Visible = visible.Any(t => (t & part.PartType) != 0);
                part.Opacity = 1.0;
                part.IsMouseCollider = MouseColliderState.Unset;
            }
        }

        private readonly Dictionary<ToothPart, bool> _savedVertexColoring = new Dictionary<ToothPart, bool>();

        public void SaveUseVertexColoringFlags()
        {
            foreach (var part in GetJaw()?.Teeth.SelectMany(t => t.Parts) ?? Enumerable.Empty<ToothPart>())
                _savedVertexColoring[part] = part.UseVertexColoring;
        }

        public void SaveUseVertexColoringFlag(ToothPart part) => _savedVertexColoring[part] = part.UseVertexColoring;

        public void RestoreUseVertexColoringFlags()
        {
            foreach (var saved in _savedVertexColoring)
                saved.Key.UseVertexColoring = saved.Value;
            _savedVertexColoring.Clear();
        }

        // The postfix of the scene file a processor step saves into the project folder.
        public virtual string AutoSaveScenePostFix => string.Empty;

        // Saving scenes to the project folder is the host's; nothing is saved here.
        // sceneChanged: whether the scene changed since the last save (the host then also stores the changed parts).
        public Task<bool> AutoSaveSceneToProjectDirForProcessorAsync(bool sceneChanged, bool waitForCompletion, bool showErrors = true)
            => AutoSaveSceneToProjectDirForProcessorAsync(waitForCompletion, showErrors);

        public Task<bool> AutoSaveSceneToProjectDirForProcessorAsync(bool waitForCompletion = true, bool showErrors = true)
        {
            return Task.FromResult(false);
        }

        // Null when the host did not try to save.
        public async Task<bool?> AutoSaveSceneToProjectDirForProcessorAsync(bool waitForCompletion, bool showErrors, string fileNameSuffix)
        {
            return await AutoSaveSceneToProjectDirForProcessorAsync(waitForCompletion, showErrors);
        }

        // Reports the exception and shows it to the user.
        public void ShowAndHandleException(Exception ex) => ErrorReporting.HandleException(ex, true);

        // Whether accepting writes files; null when the user cancels the question.
        public virtual bool? DoesControlWriteDataToHardDiscOnAccept(bool askUserQuestion) => false;

        // Called when the host saves the scene while this step is open; false refuses, with a reason.
        protected virtual bool OnSaveSceneInvocation(ref string cancelReason) => true;

        // Set while the host saves the scene of this step to the project folder; never here.
        public bool AutoSaveSceneToProjectDirForProcessorIsCurrentlyRunning { get; protected set; }

        // Called by the host's scene saving around writing the scene file.
        protected virtual void OnSaveSceneStart(object sender, EventArgs e) { }


        protected virtual void OnSaveSceneEnd(object sender, EventArgs e) { }

        // The processor the wizard goes on with after this one; null for its default next step.
        public Type NextProcessorOverride { get; set; }
        // Whether the control has its own RejectAsync (the host's controls that do override this).
        public virtual bool ImplementsRejectAsync => false;

        // Whether a scene saved while this control is open remembers the control, to open it again on loading.
        public bool SaveSceneShallRememberWhenThisControlWasOpen { get; set; } = true;

        // The older name of ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates.
        public void ApplyDefaultVisibilites() => ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
        // The question text listing the parts that would be saved again.
        public static string SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(List<ToothPart> parts, string translationKey)
            => DentalConfig.ConfigBase.Translation[translationKey] + Environment.NewLine + string.Join(Environment.NewLine, parts.Select(p => p.FileName));
}
}
