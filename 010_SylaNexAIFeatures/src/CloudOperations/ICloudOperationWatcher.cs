namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// A watcher the watcher manager ticks; each tick returns the delay until the next one.
/// </summary>
internal interface ICloudOperationWatcher
{
    bool IsDisposed { get; }

    Task<TimeSpan> OnTickAsync(CancellationToken cancellationToken);
}
