/*
 * Stores typed values (bool, int, double, Vec3, Matrix4) as mesh metadata on a hidden helper mesh
 * that is registered as a part of an undo/redo controller, so that undoing and redoing restores
 * those values along with the real parts. Every value write goes through the generic setters,
 * which compare against the stored value, open a backup synchronizer over the controller's parts,
 * write the metadata and then move the helper mesh so a backup step is recorded. Timed writes keep
 * one synchronizer open across rapid changes to the same tag and close it with dispatcher timers
 * or an explicit end call. Undo/redo start and end events snapshot and compare the tracked tags
 * and report each property whose stored string changed. All per-model state (synchronizer, timers,
 * tracked tags, snapshot) lives on the nested model, so calls for one model must go through this
 * service.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalConfig.Services.Timers;
using DentalConfig.Services.Timers.Model;
using DentalHelperLib;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Services;

internal class UndoRedoSyncedMetadataService : IUndoRedoSyncedMetadataService
{
    #region fields

    /// <summary>
    /// Creates the dispatcher timers used by the timed setters; each model holds at most one apply
    /// timer and one finalization timer at a time.
    /// </summary>
    private readonly ITimerFactoryService _timerFactory;

    /// <summary>
    /// Tolerance passed to the double, Vec3 and Matrix4 comparisons; for example 1.0 and 1.0005
    /// count as the same double, so writing the second returns without a new backup.
    /// </summary>
    internal const double EpsilonOfOneMicron = 0.001;

    /// <summary>
    /// Offset by which the helper mesh is moved forward and back on every forced backup, so its
    /// geometry alternates between two positions.
    /// </summary>
    internal static readonly Vec3 ArbitrarySmallTranslationVector = new(0.001, 0.001, 0.001);
    internal static readonly Matrix4 ArbitrarySmallTranslation = Matrix4.Translation(ArbitrarySmallTranslationVector);

    /// <summary>
    /// Metadata key on the helper mesh that records which of the two positions the mesh is in; it
    /// is not a tracked tag and is never reported.
    /// </summary>
    internal const string IsTransformedMetadataKey = "backupInfoPartIsTransformed";

    #endregion fields

    #region constructors

    public UndoRedoSyncedMetadataService(ITimerFactoryService TimerFactory)
    {
        _timerFactory = TimerFactory;
    }

    #endregion constructors

    #region methods

    #region public interface methods

    /// <summary>
    /// Throws unless the controller is the concrete UndoRedoControlInformation, because parts are
    /// added and events subscribed on that type. Without a notify action the model is returned with
    /// no undo/redo handlers, so undo and redo never report changed properties for it.
    /// </summary>
    public IUndoRedoSyncMetadataModel CreateSyncObject(IUndoRedoControlInformationDotNet iundoRedo, Action<string>? notifyOnChangeAction)
    {
        if (iundoRedo is not UndoRedoControlInformation undoRedo) throw new ArgumentException("The given undoRedo is not of type UndoRedoControlInformation or null.");

        // The helper part is a sphere on its own new Viewer; both are disposed by the model's
        // Dispose, not by the controller.
        var backupInfoPart = MeshFactoryDotNet.CreateSphere(new Viewer(), 1);
        undoRedo.AddPart(backupInfoPart);
        var result = new UndoRedoSyncMetadataModel(backupInfoPart, undoRedo);
        if (notifyOnChangeAction == null) return result;

        result.ActionOnTagValueChanged = notifyOnChangeAction;

        AddEventHandlers(result, undoRedo);
        return result;
    }

    /// <summary>
    /// Moves an existing model to another controller: handlers are removed first so the old
    /// controller no longer calls into the model, the helper part is moved between the controllers'
    /// part lists, and handlers are attached again only if a notify action was set.
    /// </summary>
    public void SwitchUndoRedoControlInformation(IUndoRedoSyncMetadataModel syncModel, IUndoRedoControlInformationDotNet newIUndoRedo)
    {
        if (newIUndoRedo is not UndoRedoControlInformation newUndoRedo) throw new ArgumentException("The given undoRedo is not of type UndoRedoControlInformation or null.");

        if (syncModel is not UndoRedoSyncMetadataModel modelInternal) throw new ArgumentException();

        modelInternal.RemoveHandlersAction?.Invoke();

        modelInternal.UndoRedo.RemovePart(modelInternal.SyncObject);
        newUndoRedo.AddPart(modelInternal.SyncObject);

        modelInternal.UndoRedoInternal = newUndoRedo;

        if (modelInternal.ActionOnTagValueChanged == null) return;

        AddEventHandlers(modelInternal, newUndoRedo);
    }

    /// <summary>
    /// With CallerMemberName the tag defaults to the calling property's name, so a property getter
    /// can call this without naming itself; an explicit null tag throws.
    /// </summary>
    public bool IsValueSet(IUndoRedoSyncMetadataModel syncModel, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return IsValueSet(syncModel.SyncObject, tag);
    }

    /// <summary>
    /// Each getter overload reads the tag from the helper mesh and returns defaultValue when the
    /// key is absent; none of them creates a backup or touches timers.
    /// </summary>
    public bool GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, bool defaultValue, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return GetBoolMetadataOrDefault(syncModel.SyncObject, tag, defaultValue);
    }

    public int GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, int defaultValue, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return GetIntMetadataOrDefault(syncModel.SyncObject, tag, defaultValue);
    }

    public double GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, double defaultValue, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return GetDoubleMetadataOrDefault(syncModel.SyncObject, tag, defaultValue);
    }

    public Vec3 GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, Vec3 defaultValue, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return GetVec3MetadataOrDefault(syncModel.SyncObject, tag, defaultValue);
    }

    public Matrix4 GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, Matrix4 defaultValue, [CallerMemberName] string tag = null!)
    {
        ArgumentNullException.ThrowIfNull(tag);

        return GetMatrix4MetadataOrDefault(syncModel.SyncObject, tag, defaultValue);
    }

    /// <summary>
    /// Returns the open synchronizer, or null when the tag already holds an equal value; the
    /// returned object is also kept as the model's last synchronizer and is disposed by the next
    /// write or by an undo/redo start.
    /// </summary>
    public IDisposable? SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, bool value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValue<bool>(syncModel, value, tag, propertyName, GetBoolMetadataOrDefault, SetValueBool, BoolEquals);
    }

    public IDisposable? SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, int value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValue<int>(syncModel, value, tag, propertyName, GetIntMetadataOrDefault, SetValueInt, IntEquals);
    }

    public IDisposable? SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, double value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValue<double>(syncModel, value, tag, propertyName, GetDoubleMetadataOrDefault, SetValueDouble, DoubleEquals);
    }

    public IDisposable? SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValue<Matrix4>(syncModel, value, tag, propertyName, GetMatrix4MetadataOrDefault, SetValueMatrix4, Matrix4Equals);
    }

    public IDisposable? SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, Vec3 value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValue<Vec3>(syncModel, value, tag, propertyName, GetVec3MetadataOrDefault, SetValueVec3, Vec3Equals);
    }


    /// <summary>
    /// Writes the value and forces a backup but opens no synchronizer, so the change joins whatever
    /// backup step is currently open; returns false when the stored value is already equal.
    /// </summary>
    public bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, bool value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithoutSynchronizer<bool>(syncModel, value, tag, propertyName, GetBoolMetadataOrDefault, SetValueBool, BoolEquals);
    }

    public bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, int value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithoutSynchronizer<int>(syncModel, value, tag, propertyName, GetIntMetadataOrDefault, SetValueInt, IntEquals);
    }

    public bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, double value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithoutSynchronizer<double>(syncModel, value, tag, propertyName, GetDoubleMetadataOrDefault, SetValueDouble, DoubleEquals);
    }

    public bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithoutSynchronizer<Matrix4>(syncModel, value, tag, propertyName, GetMatrix4MetadataOrDefault, SetValueMatrix4, Matrix4Equals);
    }

    public bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, Vec3 value, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithoutSynchronizer<Vec3>(syncModel, value, tag, propertyName, GetVec3MetadataOrDefault, SetValueVec3, Vec3Equals);
    }

    /// <summary>
    /// Returns false when the stored value is already equal; otherwise schedules applyAction and
    /// keeps the backup open until the finalization timer fires or EndCurrentTimedSynchronization
    /// is called.
    /// </summary>
    public bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, bool value, Action applyAction, [CallerMemberName] string tag = null!, int executeAfter = IUndoRedoSyncedMetadataService.DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = IUndoRedoSyncedMetadataService.DefaultTimerFinalizeAfterMiliseconds, string propertyName = null!)
    {
        return SetSyncedValueWithTimer<bool>(syncModel, value, tag, propertyName, applyAction, executeAfter, finalizeAfter, GetBoolMetadataOrDefault, SetValueBool, BoolEquals);
    }

    public bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, int value, Action applyAction, [CallerMemberName] string tag = null!, int executeAfter = IUndoRedoSyncedMetadataService.DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = IUndoRedoSyncedMetadataService.DefaultTimerFinalizeAfterMiliseconds, string propertyName = null!)
    {
        return SetSyncedValueWithTimer<int>(syncModel, value, tag, propertyName, applyAction, executeAfter, finalizeAfter, GetIntMetadataOrDefault, SetValueInt, IntEquals);
    }

    public bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, double value, Action applyAction, [CallerMemberName] string tag = null!, int executeAfter = IUndoRedoSyncedMetadataService.DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = IUndoRedoSyncedMetadataService.DefaultTimerFinalizeAfterMiliseconds, string propertyName = null!)
    {
        return SetSyncedValueWithTimer<double>(syncModel, value, tag, propertyName, applyAction, executeAfter, finalizeAfter, GetDoubleMetadataOrDefault, SetValueDouble, DoubleEquals);
    }

    /// <summary>
    /// In this overload the tag comes after the two timing parameters, so positional arguments are
    /// ordered differently from the other SetSyncedValueWithTimer overloads.
    /// </summary>
    public bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, Action applyAction, int executeAfter = IUndoRedoSyncedMetadataService.DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = IUndoRedoSyncedMetadataService.DefaultTimerFinalizeAfterMiliseconds, [CallerMemberName] string tag = null!, string propertyName = null!)
    {
        return SetSyncedValueWithTimer<Matrix4>(syncModel, value, tag, propertyName, applyAction, executeAfter, finalizeAfter, GetMatrix4MetadataOrDefault, SetValueMatrix4, Matrix4Equals);
    }

    public bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, Vec3 value, Action applyAction, [CallerMemberName] string tag = null!, int executeAfter = IUndoRedoSyncedMetadataService.DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = IUndoRedoSyncedMetadataService.DefaultTimerFinalizeAfterMiliseconds, string propertyName = null!)
    {
        return SetSyncedValueWithTimer<Vec3>(syncModel, value, tag, propertyName, applyAction, executeAfter, finalizeAfter, GetVec3MetadataOrDefault, SetValueVec3, Vec3Equals);
    }

    /// <summary>
    /// Closes a pending timed update at once: disposing the wrapper runs applyAction, stops both
    /// timers and disposes the inner synchronizer. Does nothing if no timer is running, so a
    /// synchronizer from a plain SetSyncedValue is left open.
    /// </summary>
    public void EndCurrentTimedSynchronization(IUndoRedoSyncMetadataModel syncModel)
    {
        if (syncModel is UndoRedoSyncMetadataModel modelInternal
             && modelInternal.LastCreatedSynchronizer != null
             && IsTimedUpdatePending(syncModel))
        {
            modelInternal.LastCreatedSynchronizer.Dispose();
            modelInternal.LastCreatedSynchronizer = null;
        }
    }

    /// <summary>
    /// Pending means a synchronizer exists and at least one of the two timers is still set; the
    /// apply timer clears itself after firing, so with only an apply timer this becomes false after
    /// its tick.
    /// </summary>
    public bool IsTimedUpdatePending(IUndoRedoSyncMetadataModel syncModel)
    {
        return syncModel is UndoRedoSyncMetadataModel modelInternal
             && modelInternal.LastCreatedSynchronizer != null
             && (modelInternal.CurrentApplyTimer != null || modelInternal.CurrentFinalizationTimer != null);
    }

    /// <summary>
    /// Same test as IsTimedUpdatePending, narrowed to the tag that opened the current timed
    /// synchronizer.
    /// </summary>
    public bool IsTimedUpdatePendingForTag(IUndoRedoSyncMetadataModel syncModel, string tag)
    {
        return syncModel is UndoRedoSyncMetadataModel modelInternal
            && modelInternal.LastCreatedSynchronizer != null
            && (modelInternal.CurrentApplyTimer != null || modelInternal.CurrentFinalizationTimer != null)
            && modelInternal.LastCreatedSynchronizerIsForTag == tag;
    }

    #endregion public interface methods

    #region generic methods

    private T GetSyncedValueOrDefault<T>(ViewerObject backupInfoPart, T defaultValue, string tag, Func<ViewerObject, string, T, T> getMetadataAction)
    {
        return getMetadataAction(backupInfoPart, tag, defaultValue);
    }

    /// <summary>
    /// Shared path for every immediate write. Order matters: the previous synchronizer is disposed
    /// before the new one is created, the optional sleep runs before the synchronizer captures the
    /// parts, and the metadata is written only after the synchronizer exists so the change falls
    /// inside its step.
    /// </summary>
    private IDisposable? SetSyncedValue<T>(IUndoRedoSyncMetadataModel syncModel, T value, string tag, string propertyName, Func<ViewerObject, string, T, T> getMetadataAction, Action<ViewerObject, string, T> setMetadataAction, Func<T, T, bool> equalsFunc)
    {
        ArgumentNullException.ThrowIfNull(tag);
        // A null propertyName means the property to notify on undo/redo is named like the tag
        // itself.
        if (propertyName == null) propertyName = tag;

        if (syncModel is not UndoRedoSyncMetadataModel modelInternal) throw new ArgumentException("The given model is not created by this service.");

        if (syncModel.UndoRedo is not UndoRedoControlInformation undoRedo) throw new ArgumentException("The given undoRedo is not of type UndoRedoControlInformation.");

        // The new value is passed as the default, so a missing key reads back as equal; the
        // IsValueSet check below is what still lets the first write of a tag through.
        var currMetaValue = GetSyncedValueOrDefault(syncModel.SyncObject, value, tag, getMetadataAction);

        if (IsValueSet(syncModel.SyncObject, tag) && equalsFunc(currMetaValue, value))
        {
            return null;
        }

        // Only one synchronizer is open per model; writing any tag closes the one opened for an
        // earlier write.
        var lastSynchronizer = modelInternal.LastCreatedSynchronizer;
        if (lastSynchronizer != null)
        {
            lastSynchronizer.Dispose();
            modelInternal.LastCreatedSynchronizer = null;
        }

        // The synchronizer covers the controller's parts plus any parts the caller put in
        // AdditionalSyncParts.
        List<ViewerObject> partsOfUndoRedoStep = undoRedo.Parts;
        partsOfUndoRedoStep.AddRange(syncModel.AdditionalSyncParts);

        SleepIfNecessaryToAvoidBackupsGettingOutOfSync(syncModel);

        var currentSynchronizer = new BackupUpcomingChangesSynchronizer(partsOfUndoRedoStep);

        if (modelInternal is not null)
        {
            modelInternal.LastCreatedSynchronizer = currentSynchronizer;
        }

        setMetadataAction(syncModel.SyncObject, tag, value);

        // Moves the helper mesh and stores its backup data so the metadata change is recorded as
        // part of the step.
        ForceBackupInfoPartBackup(syncModel.SyncObject);

        // Registers the tag for undo/redo comparison; later writes to the same tag overwrite its
        // property name.
        syncModel.UsedTagsWithPropertiesToNotify[tag] = propertyName;

        Thread.Sleep(10);

        return currentSynchronizer;
    }

    /// <summary>
    /// Coalesces a burst of writes to one tag into a single backup step. Example with apply 200 ms
    /// and finalize 500 ms: the first call opens the synchronizer, the apply timer runs applyAction
    /// once after 200 ms, and each further call restarts the 500 ms finalization timer; when it
    /// fires, the wrapper runs applyAction again and closes the step.
    /// </summary>
    private bool SetSyncedValueWithTimer<T>(IUndoRedoSyncMetadataModel syncModel, T value, string tag, string propertyName, Action applyAction, int applyAfterMiliseconds, int? finalizeAfterMiliseconds, Func<ViewerObject, string, T, T> getMetadataAction, Action<ViewerObject, string, T> setMetadataAction, Func<T, T, bool> equalsFunc)
    {
        if (syncModel is not UndoRedoSyncMetadataModel modelInternal)
        {
            throw new ArgumentException("The given undoRedo is not of type UndoRedoControlInformation or null.");
        }

        // Zero or negative delays are rejected rather than treated as an immediate write.
        if (applyAfterMiliseconds <= 0)
        {
            throw new ArgumentException("SetSyncedValueWithTimer needs to be called with time value > 0. If you want immediate update use SetSyncedValue or end an existing timed update with EndCurrentTimedSynchronization");
        }

        // A synchronizer for this same tag is still open, so the value is written into it without
        // starting a new step; a different tag falls to the else branch, which disposes the old
        // synchronizer through SetSyncedValue.
        if (modelInternal.LastCreatedSynchronizer != null && modelInternal.LastCreatedSynchronizerIsForTag == tag)
        {
            if (!SetSyncedValueWithoutSynchronizer(syncModel, value, tag, propertyName, getMetadataAction, setMetadataAction, equalsFunc))
            {
                return false;
            }
        }
        else
        {
            // SetSyncedValue stores the raw synchronizer as LastCreatedSynchronizer; it is
            // replaced just below by the wrapper, which is what the timers and undo start dispose.
            var synchronizer = SetSyncedValue(syncModel, value, tag, propertyName, getMetadataAction, setMetadataAction, equalsFunc);
            if (synchronizer == null)
            {
                return false;
            }

            // Disposing the wrapper is the single end point of a timed update: it applies the
            // value, stops and unhooks both timers, disposes the real synchronizer and clears the
            // model's synchronizer and tag.
            modelInternal.LastCreatedSynchronizer = new DisposableAction(() =>
            { //called when the synchronizer is disposed
                applyAction(); //make sure that the value is applied

                if (modelInternal.CurrentApplyTimer != null)
                {
                    modelInternal.CurrentApplyTimer.Stop();
                    modelInternal.CurrentApplyTimer.Tick -= modelInternal.CurrentApplyTimerTickHandler;
                    modelInternal.CurrentApplyTimer = null;
                    modelInternal.CurrentApplyTimerTickHandler = null;
                }

                if (modelInternal.CurrentFinalizationTimer != null)
                {
                    modelInternal.CurrentFinalizationTimer.Stop();
                    modelInternal.CurrentFinalizationTimer.Tick -= modelInternal.CurrentFinalizationTimerTickHandler;
                    modelInternal.CurrentFinalizationTimer = null;
                }

                synchronizer.Dispose();

                modelInternal.LastCreatedSynchronizer = null;
                modelInternal.LastCreatedSynchronizerIsForTag = null;
            });

            // Set after the wrapper so the next call for this tag takes the first branch above.
            modelInternal.LastCreatedSynchronizerIsForTag = tag;
        }

        // When finalizeAfter is not greater than applyAfter, no apply timer is created and
        // applyAction runs only when the wrapper is disposed; for example finalize 100 and apply
        // 200 returns before reaching CreateAndAddApplyTimer.
        if (finalizeAfterMiliseconds.HasValue)
        {
            CreateAndAddFinalizationTimer(finalizeAfterMiliseconds.Value, modelInternal);

            //if finalizeAfterMiliseconds is set, I don't want the current value to be beeing applied
            //because then later undos would be influenced by this change as well
            if (finalizeAfterMiliseconds.Value <= applyAfterMiliseconds)
            {
                return true;
            }
        }

        // If an apply timer is still running from an earlier call in the same burst it is kept, so
        // the value is applied at that timer's original tick.
        CreateAndAddApplyTimer(applyAction, applyAfterMiliseconds, modelInternal);

        return true;
    }

    /// <summary>
    /// An existing finalization timer is restarted with Stop and Start and keeps the interval it
    /// was created with; a different finalizeAfter value on later calls does not change it.
    /// </summary>
    private void CreateAndAddFinalizationTimer(int finalizeAfterMiliseconds, UndoRedoSyncMetadataModel modelInternal)
    {
        if (modelInternal.CurrentFinalizationTimer != null)
        {
            modelInternal.CurrentFinalizationTimer.Stop();
            modelInternal.CurrentFinalizationTimer.Start();
            return;
        }

        modelInternal.CurrentFinalizationTimer = _timerFactory.CreateDispatcherTimer();
        // The tick disposes the model's current wrapper, whose dispose action removes this handler
        // and clears the timer, so the timer fires once per burst.
        modelInternal.CurrentFinalizationTimerTickHandler = (s, args) =>
        {
            modelInternal.LastCreatedSynchronizer?.Dispose();
        };
        modelInternal.CurrentFinalizationTimer.Tick += modelInternal.CurrentFinalizationTimerTickHandler;
        modelInternal.CurrentFinalizationTimer.Interval = TimeSpan.FromMilliseconds(finalizeAfterMiliseconds);
        modelInternal.CurrentFinalizationTimer.Start();
    }

    /// <summary>
    /// One-shot timer: after its first tick it runs applyAction, stops, unhooks itself and clears
    /// its fields, leaving only the finalization timer (if any) to keep the update pending.
    /// </summary>
    private void CreateAndAddApplyTimer(Action applyAction, int applyAfterMiliseconds, UndoRedoSyncMetadataModel modelInternal)
    {
        if (modelInternal.CurrentApplyTimer != null)
        {
            return; //we already have a timer somehow appending to the synchronizer, but the conditions above did not match the state of CurrentApplyTimer
        }

        modelInternal.CurrentApplyTimer = _timerFactory.CreateDispatcherTimer();
        modelInternal.CurrentApplyTimerTickHandler = (s, args) =>
        {
            // Guards against a tick arriving after the wrapper has already stopped and cleared
            // this timer.
            if (modelInternal.CurrentApplyTimer == null)
            {
                return;
            }

            applyAction();

            modelInternal.CurrentApplyTimer.Stop();
            modelInternal.CurrentApplyTimer.Tick -= modelInternal.CurrentApplyTimerTickHandler;
            modelInternal.CurrentApplyTimer = null;
            modelInternal.CurrentApplyTimerTickHandler = null;
        };
        modelInternal.CurrentApplyTimer.Tick += modelInternal.CurrentApplyTimerTickHandler;
        modelInternal.CurrentApplyTimer.Interval = TimeSpan.FromMilliseconds(applyAfterMiliseconds);
        modelInternal.CurrentApplyTimer.Start();
    }

    /// <summary>
    /// Keeps at least 310 ms between the helper's current backup step and the new one. Example:
    /// step stored at 1000 ms and now at 1200 ms gives a difference of 200, so the thread sleeps
    /// 110 ms and logs it.
    /// </summary>
    private static void SleepIfNecessaryToAvoidBackupsGettingOutOfSync(IUndoRedoSyncMetadataModel syncModel)
    {
        var lastSyncTime = syncModel.SyncObject.Backup_GetTimeOfCurrentStep();
        var now = syncModel.SyncObject.Viewer.GetCurrentTimePointInMs();
        var timeDiff = now - lastSyncTime;

        // Skipped until the model has tracked at least one tag, so the very first write never
        // waits.
        if (syncModel.UsedTagsWithPropertiesToNotify.Count > 0 && timeDiff <= 310)
        {
            Thread.Sleep(310 - (int)timeDiff);
            Trace.WriteLine($"{nameof(UndoRedoSyncedMetadataService)}: " +
                $"Slept for {310 - (int)timeDiff}ms to avoid backups getting out of sync. " +
                $"timediff: {timeDiff}, lastSyncTime: {lastSyncTime}, timeNow: {now}");
        }
    }

    /// <summary>
    /// Same comparison and write as SetSyncedValue, minus the synchronizer handling, the sleep and
    /// the trailing 10 ms pause; used for further writes while a timed synchronizer for the tag is
    /// open.
    /// </summary>
    private bool SetSyncedValueWithoutSynchronizer<T>(IUndoRedoSyncMetadataModel syncModel, T value, string tag, string propertyName, Func<ViewerObject, string, T, T> getMetadataAction, Action<ViewerObject, string, T> setMetadataAction, Func<T, T, bool> equalsFunc)
    {
        ArgumentNullException.ThrowIfNull(tag);
        if (propertyName == null) propertyName = tag;

        var currMetaValue = GetSyncedValueOrDefault(syncModel.SyncObject, value, tag, getMetadataAction);

        if (IsValueSet(syncModel.SyncObject, tag) && equalsFunc(currMetaValue, value))
        {
            return false;
        }

        setMetadataAction(syncModel.SyncObject, tag, value);

        ForceBackupInfoPartBackup(syncModel.SyncObject);

        syncModel.UsedTagsWithPropertiesToNotify[tag] = propertyName;

        return true;
    }

    #endregion generic methods

    #region meta data retrieval methods

    /// <summary>
    /// True when the key exists at all, regardless of its value; a stored false is present because
    /// bools are written as -1.
    /// </summary>
    private bool IsValueSet(ViewerObject backupInfoPart, string tag)
    {
        return backupInfoPart.GetMeshDataKeys().Contains(tag);
    }

    /// <summary>
    /// Toggles the helper mesh between its offset and original positions, so every call both
    /// changes its metadata flag and moves its geometry, and the net translation returns to zero
    /// after every second call; then refreshes the mesh and stores its backup data.
    /// </summary>
    private static void ForceBackupInfoPartBackup(ViewerObject backupInfoPart)
    {
        // A missing flag reads as 0 and takes the forward branch.
        var currentIsTransformed = backupInfoPart.GetMeshData_Int(IsTransformedMetadataKey) ?? 0;
        if (currentIsTransformed <= 0) //<= instead of == to garantuee a backup on the next operation, even if things have changed
        {
            backupInfoPart.SetMeshData_Int(IsTransformedMetadataKey, 1);
            backupInfoPart.Transform(ArbitrarySmallTranslation);
        }
        else
        {
            // The flag key is removed rather than set to 0, so the next call again reads 0 through
            // the null default.
            backupInfoPart.ClearMeshData(IsTransformedMetadataKey);
            backupInfoPart.Transform(ArbitrarySmallTranslation.Inverse());
        }

        backupInfoPart.Refresh(true, true, true, true);
        backupInfoPart.Backup_StoreData(true);
    }

    private int GetIntMetadataOrDefault(ViewerObject backupInfoPart, string tag, int defaultValue)
    {
        return backupInfoPart.GetMeshData_Int(tag) ?? defaultValue;
    }

    /// <summary>
    /// Any stored value above zero reads as true; -1, as written by SetValueBool, and 0 read as
    /// false.
    /// </summary>
    private bool GetBoolMetadataOrDefault(ViewerObject backupInfoPart, string tag, bool defaultValue)
    {
        var result = backupInfoPart.GetMeshData_Int(tag);
        return result == null ? defaultValue : result > 0;
    }

    private double GetDoubleMetadataOrDefault(ViewerObject backupInfoPart, string tag, double defaultValue)
    {
        return backupInfoPart.GetMeshData_Double(tag) ?? defaultValue;
    }

    private Matrix4 GetMatrix4MetadataOrDefault(ViewerObject backupInfoPart, string tag, Matrix4 defaultValue)
    {
        return backupInfoPart.GetMeshData_Matrix4(tag) ?? defaultValue;
    }

    private Vec3 GetVec3MetadataOrDefault(ViewerObject backupInfoPart, string tag, Vec3 defaultValue)
    {
        return backupInfoPart.GetMeshData_Point(tag) ?? defaultValue;
    }

    #endregion meta data retrieval methods

    #region equals methods

    private bool BoolEquals(bool a, bool b) => a == b;
    private bool IntEquals(int a, int b) => a == b;
    /// <summary>
    /// Finite values are equal within EpsilonOfOneMicron. If either is NaN or infinite, only the
    /// NaN and infinity flags are compared, so NaN equals NaN and positive and negative infinity
    /// compare as equal.
    /// </summary>
    private bool DoubleEquals(double a, double b)
    {
        if (!double.IsNaN(a) && !double.IsInfinity(a) && !double.IsNaN(b) && !double.IsInfinity(b))
        {
            return (a - b).IsAlmostZero(EpsilonOfOneMicron);
        }
        return (double.IsNaN(a) == double.IsNaN(b)) && (double.IsInfinity(a) == double.IsInfinity(b));
    }
    /// <summary>
    /// Finite matrices use the library's near-equality with EpsilonOfOneMicron; otherwise only the
    /// NaN and infinity flags of the two matrices are compared.
    /// </summary>
    private bool Matrix4Equals(Matrix4 a, Matrix4 b)
    {
        if (!a.isNaN_Or_Infinity && !b.isNaN_Or_Infinity)
        {
            return a.isAlmostEqual(b, EpsilonOfOneMicron);
        }
        return (a.isNaN == b.isNaN) && (a.isInfinity == b.isInfinity);
    }
    /// <summary>
    /// Same rule as Matrix4Equals, applied to vectors.
    /// </summary>
    private bool Vec3Equals(Vec3 a, Vec3 b)
    {
        if (!a.isNaN_Or_Infinity && !b.isNaN_Or_Infinity)
        {
            return a.isEqual(b, EpsilonOfOneMicron);
        }
        return (a.isNaN == b.isNaN) && (a.isInfinity == b.isInfinity);
    }

    #endregion equals methods

    #region meta data retrieval functions

    private void SetValueBool(ViewerObject backupInfoPart, string tag, bool value)
    {
        // Stores -1 instead of 0 for false, so both values occupy the key and
        // GetBoolMetadataOrDefault maps them back by sign.
        backupInfoPart.SetMeshData_Int(tag, value ? 1 : -1);
    }
    private void SetValueInt(ViewerObject backupInfoPart, string tag, int value)
    {
        backupInfoPart.SetMeshData_Int(tag, value);
    }
    private void SetValueDouble(ViewerObject backupInfoPart, string tag, double value)
    {
        backupInfoPart.SetMeshData_Double(tag, value);
    }
    private void SetValueVec3(ViewerObject backupInfoPart, string tag, Vec3 value)
    {
        backupInfoPart.SetMeshData_Point(tag, value);
    }
    private void SetValueMatrix4(ViewerObject backupInfoPart, string tag, Matrix4 value)
    {
        backupInfoPart.SetMeshData_Matrix4(tag, value);
    }

    #endregion meta data retrieval functions

    #region events

    /// <summary>
    /// The lambdas are kept in locals so RemoveHandlersAction can unsubscribe exactly these
    /// delegates from this controller; SwitchUndoRedoControlInformation and Dispose call it.
    /// </summary>
    private void AddEventHandlers(UndoRedoSyncMetadataModel result, UndoRedoControlInformation undoRedo)
    {
        UndoRedoActionEventHandler startHandler = (sender, undo_otherwise_redo) => UndoRedo_OnUndoRedoActionStart(result, sender, undo_otherwise_redo);
        UndoRedoActionEventHandler endHandler = (sender, undo_otherwise_redo) => UndoRedo_OnUndoRedoActionEnd(result, sender, undo_otherwise_redo);
        undoRedo.OnUndoRedoActionStart += startHandler;
        undoRedo.OnUndoRedoActionEnd += endHandler;
        result.RemoveHandlersAction = () =>
        {
            undoRedo.OnUndoRedoActionStart -= startHandler;
            undoRedo.OnUndoRedoActionEnd -= endHandler;
        };
    }

    /// <summary>
    /// Before an undo or redo, any open or timed synchronizer is closed so its step is complete,
    /// then the string form of every tracked tag is snapshotted for comparison at the end.
    /// </summary>
    private void UndoRedo_OnUndoRedoActionStart(UndoRedoSyncMetadataModel syncModel, UndoRedoControlInformation sender, bool undo_otherwise_redo)
    {
        syncModel.LastCreatedSynchronizer?.Dispose();

        syncModel.MetaBeforeCurrentUndo.Clear();
        syncModel.MetaBeforeCurrentUndo.AddRange
        (
            syncModel.SyncObject.GetMeshDataAsStrings()
                .Where(kvp => syncModel.UsedTagsWithPropertiesToNotify.Keys.Contains(kvp.Key))
        );
    }

    /// <summary>
    /// Compares the snapshot with the tags after the undo/redo and calls the notify action once per
    /// tag whose string differs, including a tag that appeared or disappeared, passing the
    /// registered property name.
    /// </summary>
    private void UndoRedo_OnUndoRedoActionEnd(UndoRedoSyncMetadataModel syncModel, UndoRedoControlInformation sender, bool undo_otherwise_redo)
    {
        if (syncModel.ActionOnTagValueChanged == null) return;

        // Untracked keys such as the position flag are filtered out, so moving the helper mesh
        // back and forth never triggers a notification.
        var currMetaStrings = syncModel.SyncObject.GetMeshDataAsStrings()
                .Where(kvp => syncModel.UsedTagsWithPropertiesToNotify.Keys.Contains(kvp.Key))
                .ToDictionary();

        foreach (var (tag, propertyName) in syncModel.UsedTagsWithPropertiesToNotify)
        {
            string? beforeValue = null;
            string? afterValue = null;

            // A tag absent before or after leaves its value null, so null versus a string counts
            // as a change while absent on both sides does not.
            syncModel.MetaBeforeCurrentUndo.ToDictionary().TryGetValue(tag, out beforeValue);
            currMetaStrings.TryGetValue(tag, out afterValue);

            if (!string.Equals(beforeValue, afterValue))
            {
                syncModel.ActionOnTagValueChanged(propertyName);
            }
        }

        // The snapshot is cleared after use so the next undo/redo starts from its own snapshot.
        syncModel.MetaBeforeCurrentUndo.Clear();
    }

    #endregion events
    #endregion methods

    /// <summary>
    /// Per-sync-object state owned by the service: the helper mesh, the controller it is registered
    /// with, tracked tags, the undo snapshot, the open synchronizer and the two timers. Dispose
    /// releases the helper mesh and its Viewer and unsubscribes from the controller.
    /// </summary>
    internal class UndoRedoSyncMetadataModel(ViewerObject syncObject, UndoRedoControlInformation undoRedo) : IUndoRedoSyncMetadataModel, IDisposable
    {
        #region properties

        /// <summary>
        /// Extra parts included in every synchronizer created for this model, in addition to the
        /// controller's own parts.
        /// </summary>
        public IList<ViewerObject> AdditionalSyncParts { get; } = [];
        private readonly List<KeyValuePair<string, string>> _metaBeforeCurrentUndo = [];
        /// <summary>
        /// Maps each tag written through this model to the property name reported when an undo or
        /// redo changes it.
        /// </summary>
        private readonly Dictionary<string, string> _usedTagsWithPropertiesToNotify = [];

        #endregion properties

        #region IUndoRedoSyncModel implementation

        public ViewerObject SyncObject { get; } = syncObject;
        /// <summary>
        /// Settable so SwitchUndoRedoControlInformation can move the model to another controller.
        /// </summary>
        public UndoRedoControlInformation UndoRedoInternal { get; set; } = undoRedo;
        public IUndoRedoControlInformationDotNet UndoRedo => UndoRedoInternal;

        public List<KeyValuePair<string, string>> MetaBeforeCurrentUndo => _metaBeforeCurrentUndo;
        public Action<string>? ActionOnTagValueChanged { get; set; }
        public Action? RemoveHandlersAction { get; set; }

        /// <summary>
        /// Either a raw synchronizer from SetSyncedValue or the DisposableAction wrapper of a timed
        /// update; null when no step is open.
        /// </summary>
        public IDisposable? LastCreatedSynchronizer { get; set; }
        /// <summary>
        /// Tag that opened the current timed synchronizer; plain SetSyncedValue writes do not set
        /// it.
        /// </summary>
        public string? LastCreatedSynchronizerIsForTag { get; set; }

        /// <summary>
        /// Each timer's handler is stored next to it so the exact delegate can be removed from Tick
        /// when the timer is torn down.
        /// </summary>
        public IDispatcherTimer? CurrentApplyTimer { get; set; }
        public EventHandler? CurrentApplyTimerTickHandler { get; set; }
        public IDispatcherTimer? CurrentFinalizationTimer { get; set; }
        public EventHandler? CurrentFinalizationTimerTickHandler { get; set; }

        public IDictionary<string, string> UsedTagsWithPropertiesToNotify => _usedTagsWithPropertiesToNotify;

        #endregion IUndoRedoSyncModel implementation

        #region disposal

        /// <summary>
        /// Makes Dispose idempotent; a second call returns without touching the already disposed
        /// mesh or Viewer.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            SyncObject.Dispose();
            SyncObject.Viewer.Dispose();
            RemoveHandlersAction?.Invoke();
            ActionOnTagValueChanged = null;
        }

        #endregion
    }
}
