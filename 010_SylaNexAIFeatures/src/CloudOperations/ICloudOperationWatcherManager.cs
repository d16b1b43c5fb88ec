using SylaNex.AIFeatures.ViewModels;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Schedules the ticks of the registered operation watchers.
/// </summary>
public interface ICloudOperationWatcherManager : IDisposable
{
    internal bool Register(ICloudOperationWatcher watcher);

    internal bool Unregister(ICloudOperationWatcher watcher);

    IDisposable PauseFurtherTasksHolder();

    Task StartAsync(IEnumerable<IAIDesignOperationStatusSource>? statusSourcesToInitialize = null);
}
