// Stand-in for the CAD host's DentalHelperLib.BackupUpcomingChangesSynchronizer: while it lives, changes of the parts
// go into one backup step; disposing it stores that step.
using DentalBaseDotNet;

namespace DentalHelperLib;

public sealed class BackupUpcomingChangesSynchronizer(List<ViewerObject> parts) : IDisposable
{
    public List<ViewerObject> Parts { get; } = parts;

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts) : this(parts.Cast<ViewerObject>().ToList()) { }

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts, bool synchronize) : this(parts) { }

    public BackupUpcomingChangesSynchronizer(List<DentalData.ToothPart> parts, bool synchronize, AsyncOperationWatchDog watchDog, bool storeOnDispose, object arg5, object arg6) : this(parts) { }

    public void Dispose() => Parts.ForEach(p => p.Backup_StoreData(true));
}
