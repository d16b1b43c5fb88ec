// Stand-in for the CAD host's DentalHelperLib.UndoRedoControlInformation: the parts one undo/redo step covers.
using DentalBaseDotNet;

namespace DentalHelperLib;

public class UndoRedoControlInformation : IUndoRedoControlInformationDotNet, IDisposable
{
    public List<ViewerObject> Parts { get; } = new();

    // While set, one undo/redo request goes back or forth one step only, whatever the estimation of changes says.
    public bool NeverDoMoreThanOneUndoRedoBasedOnChangedEstimation { get; set; }

    public event UndoRedoActionEventHandler OnUndoRedoActionStart;
    public event UndoRedoActionEventHandler OnUndoRedoActionEnd;
    // Raised after an undo or redo step succeeded; the stand-in's Undo and Redo never succeed.
    public event UndoRedoActionEventHandler OnUndoRedoActionSuccessEvent;
    public event UndoRedoActionEventHandler OnUndoRedoActionFailedEvent;

    public void AddPart(ViewerObject part) => Parts.Add(part);
    public void RemovePart(ViewerObject part) => Parts.Remove(part);

    // The stand-in keeps no persistence flag of a part, so every part is removed.
    public void RemoveParts(bool onlyNonPersistent = false) => Parts.Clear();
    public void RemovePart(ViewerObject part, bool removeFromToothBackup) => Parts.Remove(part);

    public void AddPart(ViewerObject part, bool makeBackupNow, bool arg3) => AddPart(part, makeBackupNow);

    public void AddPart(ViewerObject part, bool makeBackupNow)
    {
        if (!Parts.Contains(part))
            Parts.Add(part);
        if (makeBackupNow)
            _backupTime++;
    }

    // Whether the not yet stored state of the parts is stored as a step before undoing.
    public enum UndoActionStoreExistingNonSavedStateMode
    {
        DoNotStore,
    }

    // The host keeps mesh backups of the parts; the stand-in holds none, so there is nothing to undo or redo.
    public bool Undo() => false;
    public bool UndoAction_AllSteps(UndoActionStoreExistingNonSavedStateMode mode, bool raiseEvents) => false;
    public bool Redo() => false;

    // Drops the backups the steps kept once the control no longer uses them.
    public void RemoveBackupsAfterUndoRedoControlInformationUsage() => Parts.Clear();

    public void Dispose() => Parts.Clear();

    /// <summary>Runs an undo (or redo) step, raising the start and end events around it.</summary>
    public void RunUndoRedo(bool undo, Action step)
    {
        OnUndoRedoActionStart?.Invoke(this, undo);
        step?.Invoke();
        OnUndoRedoActionEnd?.Invoke(this, undo);
    }
    // Whether the part changed since its backup; the stand-in keeps no mesh states, so it cannot tell (null).
    public bool? PartChangedSinceBackup(ViewerObject part) => null;

    // A stamp of the last backup step; changes since a stamp are the backups made after it.
    private ulong _backupTime;

    public ulong CurrentBackupTime() => _backupTime;

    public bool AnyChangesSince(ulong backupTime) => _backupTime > backupTime;

    // Whether a snapshot of the parts was stored.
    public bool HasSnapshot { get; set; }

    // The parts each undoable action changed, newest first.
    public List<ChangedPartsOfAction> TotalToothPartsChangedPerAction { get; } = new();

    public class ChangedPartsOfAction
    {
        public List<ViewerObject> Parts { get; } = new();

        // Whether undoing the action warns that the parts were warped.
        public bool ShowWarpingWarning { get; set; }
    }
}
