/*
 * Builds CloudOperationWatcherManager instances from the caller's concurrency limit, limiter,
 * online check and stop token. Each manager also receives the single state DAO given to this
 * factory's constructor, so every manager it creates shares that DAO.
 */
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using System;
using System.Threading;

namespace SylaNex.AIFeatures.CloudOperations;

internal class CloudOperationWatcherManagerFactory : ICloudOperationWatcherManagerFactory
{
    private ICloudOperationStateDao _cloudOperationStateDao;

    public CloudOperationWatcherManagerFactory(ICloudOperationStateDao cloudOperationStateDao)
    {
        _cloudOperationStateDao = cloudOperationStateDao;
    }

    public ICloudOperationWatcherManager Create(
        int maxParallelWatcherConcurrency,
        GenericLimiter subtaskLimiter,
        Func<bool> isOnlineCheckFastCacheRead,
        CancellationToken cancelAndStopEverythingToken)
    {
        return new CloudOperationWatcherManager(
            maxParallelWatcherConcurrency,
            subtaskLimiter,
            isOnlineCheckFastCacheRead,
            _cloudOperationStateDao,
            cancelAndStopEverythingToken);
    }
}
