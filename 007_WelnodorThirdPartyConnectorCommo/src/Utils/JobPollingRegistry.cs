using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.Utils;

/// <summary>
/// Holds polling jobs by id until a caller collects a completed result or the cleanup timer drops
/// them after the TTL.
/// </summary>
public sealed class JobPollingRegistry<TResult> : IDisposable
{
    private readonly ILogger _logger;
    private readonly string _transferKind;
    private readonly Timer _staleJobCleanupTimer;
    private readonly ConcurrentDictionary<Guid, CloudStoragePollingJob<TResult>> _jobs = new();

    /// <summary>
    /// The duration to keep completed jobs available for status queries. Once this duration has passed, the job will be removed from the registry, even if the job was never collected.
    /// </summary>
    private readonly TimeSpan _completedJobTtl;

    /// <summary>
    /// The interval at which the registry checks for stale jobs to remove.
    /// </summary>
    private readonly TimeSpan _cleanupCheckInterval;

    public JobPollingRegistry(ILogger logger, string transferKind, TimeSpan cleanupCheckInterval, TimeSpan completedJobTtl)
    {
        _logger = logger;
        _cleanupCheckInterval = cleanupCheckInterval;
        _completedJobTtl = completedJobTtl;
        _transferKind = transferKind;

        // The first sweep runs one interval after construction and then repeats on a pool thread,
        // concurrently with GetJobStatus.
        _staleJobCleanupTimer = new Timer(CleanupStaleJobs, null, _cleanupCheckInterval, _cleanupCheckInterval);
    }

    public CloudStoragePollingJob<TResult> CreateNewJob()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        var id = Guid.NewGuid();

        // The job is registered without a task. Until the caller assigns Task, status queries
        // report it as not completed and cleanup skips it.
        var job = new CloudStoragePollingJob<TResult>
        {
            JobId = id,
        };

        var added = _jobs.TryAdd(id, job);
        if (!added)
        {
            _logger.LogError("Could not register new {transferKind} job.", _transferKind);
            // Callers must handle null here, which is returned when the id is already present.
            return null;
        }

        _logger.LogInformation("Registered {transferKind} job '{jobId}'.", _transferKind, id);
        return job;
    }

    public async Task<(bool Completed, TResult Result)> GetJobStatus(Guid jobId)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (!_jobs.TryGetValue(jobId, out var job))
        {
            _logger.LogError("Requested {transferKind} status for job '{jobId}'. No such job exists.", _transferKind, jobId);
            throw new JobNotFoundException(jobId);
        }

        if (job?.Task is null)
        {
            _logger.LogError("Requested job '{jobId}' is not initialized yet, but already called.", jobId);
            return (false, default);
        }

        if (!job.Task.IsCompleted)
        {
            _logger.LogDebug("Job '{jobId}' is still running.", jobId);
            return (false, default);
        }

        // If task completed: Remove. We do this first to get rid of the job and get it off our hands even if the
        // task is faulted. Otherwise, we'd never get rid of faulted ones.
        if (_jobs.TryRemove(jobId, out _))
        {
            _logger.LogInformation("Removed job '{jobId}' from {transferKind} list.", jobId, _transferKind);
        }
        else
        {
            _logger.LogInformation("Tried to remove job '{jobId}', but it does not exist (any more).", jobId);
        }

        try
        {
            _logger.LogDebug("Job '{jobId}' completed.", jobId);
            // Awaiting an already completed task does not block. A faulted or canceled task
            // rethrows here, after the job has already been removed.
            var result = await job.Task;
            _logger.LogInformation("Job '{jobId}' completed successfully.", jobId);
            return (true, result);
        }
        catch (TaskCanceledException)
        {
            _logger.LogInformation("Job '{jobId}' was canceled.", jobId);
            throw;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Job '{jobId}' faulted.", jobId);
            throw;
        }
    }

    private void CleanupStaleJobs(object state)
    {
        _logger.LogDebug("Start polling for stale {transferKind} processes...", _transferKind);
        var oldestPossibleTimestamp = DateTime.UtcNow - _completedJobTtl;
        foreach (var entry in _jobs)
        {
            var job = entry.Value;
            if (job?.Task is null || !job.Task.IsCompleted)
            {
                continue;
            }

            // Only the first sweep that sees the task completed stamps the time, so the TTL counts
            // from that sweep and a job can live up to TTL plus one interval.
            Interlocked.CompareExchange(
                ref job.FirstCheckWhereTaskWasCompletedTicks,
                DateTime.UtcNow.Ticks,
                comparand: 0);
            // TryRemove fails if GetJobStatus collected the job meanwhile, and then nothing is
            // logged.
            if (job.FirstCheckWhereTaskWasCompletedTicks < oldestPossibleTimestamp.Ticks &&
                _jobs.TryRemove(entry.Key, out _))
            {
                _logger.LogWarning(
                    "Removed stale {transferKind} job '{jobId}'. It completed more than {completedJobTtl} ago, but was never collected.",
                    _transferKind,
                    entry.Key,
                    _completedJobTtl);
            }
        }

        _logger.LogDebug("Completed polling for stale {transferKind}.", _transferKind);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The timer stops but remaining jobs stay in the dictionary, and later calls throw
        // ObjectDisposedException.
        _disposed = true;
        _staleJobCleanupTimer.Dispose();
    }

    private volatile bool _disposed;
}

public sealed class CloudStoragePollingJob<TResult>
{
    public Guid JobId;
    /// <summary>
    /// Volatile so the timer thread sees the task once it is assigned.
    /// </summary>
    public volatile Task<TResult> Task;

    /// <summary>
    /// Allows to keep track of jobs that have completed, but are not cleaned up. In this case, once enough
    /// time has passed since the task completed, the job is considered stale.
    /// </summary>
    public long FirstCheckWhereTaskWasCompletedTicks;
}

public class JobNotFoundException : Exception
{
    public JobNotFoundException(Guid jobId) : base($"Job with id '{jobId}' was not found.")
    {
    }
}
