using Microsoft.Extensions.Logging.Abstractions;
using Welnodor.ThirdPartyConnector.Common.Utils;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

public class PollingTests
{
    [Fact]
    public void DelayDoublesEveryXStepsUpToTheMaximum()
    {
        // Starts at 1 s and doubles every 2 steps up to 6 s: 1,1,2,2,4,4, then 8 capped to 6. The
        // nine delays add up to 32 s.
        var calculator = new ExponentialPollingDelayCalculator(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(6), 2);
        var delays = Enumerable.Range(0, 9).Select(_ => calculator.GetNextDelay().TotalSeconds);
        Assert.Equal(new double[] { 1, 1, 2, 2, 4, 4, 6, 6, 6 }, delays);
        Assert.Equal((9u, TimeSpan.FromSeconds(32)), (calculator.ExecutedDelaysCount, calculator.TotalDelayedTime));

        // A zero minimum, a maximum below the minimum, and a step count of 0 are all rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ExponentialPollingDelayCalculator(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
        Assert.Throws<ArgumentOutOfRangeException>(() => new ExponentialPollingDelayCalculator(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1)));
        Assert.Throws<ArgumentOutOfRangeException>(() => new ExponentialPollingDelayCalculator(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), 0));
    }

    [Fact]
    public async Task JobsReportRunningThenTheirResultOnceAndAreThenGone()
    {
        // The hour-long intervals keep cleanup from running during this test.
        using var registry = new JobPollingRegistry<string>(NullLogger.Instance, "upload", TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        var job = registry.CreateNewJob();
        // A job with no task yet reads as not done with a default result.
        Assert.Equal((false, null), await registry.GetJobStatus(job.JobId));

        var done = new TaskCompletionSource<string>();
        job.Task = done.Task;
        Assert.Equal((false, null), await registry.GetJobStatus(job.JobId));
        done.SetResult("uploaded");
        // A finished result is handed out once, and the job is then removed.
        Assert.Equal((true, "uploaded"), await registry.GetJobStatus(job.JobId));
        await Assert.ThrowsAsync<JobNotFoundException>(() => registry.GetJobStatus(job.JobId));

        var failing = registry.CreateNewJob();
        failing.Task = Task.FromException<string>(new IOException("lost"));
        // A failed task rethrows its exception on the first query, and the job is then removed as
        // well.
        await Assert.ThrowsAsync<IOException>(() => registry.GetJobStatus(failing.JobId));
        await Assert.ThrowsAsync<JobNotFoundException>(() => registry.GetJobStatus(failing.JobId));

        registry.Dispose();
        await Assert.ThrowsAsync<ObjectDisposedException>(() => registry.GetJobStatus(job.JobId));
    }

    [Fact]
    public async Task CompletedJobsNeverCollectedAreRemoved()
    {
        // Intervals of milliseconds, so cleanup runs several times within the 500 ms wait below.
        using var registry = new JobPollingRegistry<int>(NullLogger.Instance, "download", TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(50));
        var stale = registry.CreateNewJob();
        stale.Task = Task.FromResult(1);
        var running = registry.CreateNewJob();
        running.Task = new TaskCompletionSource<int>().Task;

        await Task.Delay(500);
        await Assert.ThrowsAsync<JobNotFoundException>(() => registry.GetJobStatus(stale.JobId));
        // A job still running is kept, however old, and reads as not done with result 0.
        Assert.Equal((false, 0), await registry.GetJobStatus(running.JobId));
    }
}
