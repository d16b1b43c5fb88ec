// Stand-in for the CAD host's DentalHelperLib.BackupUpcomingChangesSynchronizer: while it lives, changes of the parts
// go into one backup step; disposing it stores that step.
using DentalBaseDotNet;

namespace DentalHelperLib;

public sealed class BackupUpcomingChangesSynchronizer(List<ViewerObject> parts) : IDisposable
{
    public List<ViewerObject> Parts { get; } = parts;

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts) : this(parts.Cast<ViewerObject>().ToList()) { }

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts, bool synchronize) : this(parts) { }

    public BackupUpcomingChangesSynchronizer(List<ViewerObject> parts, bool synchronize) : this(parts) { }

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts, bool synchronize, AsyncOperationWatchDog watchDog, bool storeOnDispose, object arg5, object arg6) : this(parts) { }

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts, bool synchronize, AsyncOperationWatchDog watchDog, bool storeOnDispose, object arg5) : this(parts) { }

    // When this watchdog was cancelled, disposing undoes the changes instead of storing them.
    public AsyncOperationWatchDog UndoOnDisposeIfThisWatchDogWasCanceled { get; set; }

    public void Dispose()
    {
        if (UndoOnDisposeIfThisWatchDogWasCanceled?.IsCancellationRequested == true)
            return;
        Parts.ForEach(p => p.Backup_StoreData(true));
    }

    // Ends the synchronizer; the step is stored only when asked.
    public void DisposeAndCleanup(bool storeBackup = true)
    {
        if (storeBackup)
            Dispose();
    }
}
