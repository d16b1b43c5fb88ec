using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.CloudOperations;

internal interface ICloudOperationWatcherManagerFactory
{
    /// <summary>
    /// The online check is a callback, so the state is read each time it is called, not fixed at
    /// creation.
    /// </summary>
    ICloudOperationWatcherManager Create(int maxParallelWatcherConcurrency, GenericLimiter subtaskLimiter, Func<bool> isOnlineCheckFastCacheRead, CancellationToken cancelAndStopEverythingToken);
}
