using System.Diagnostics;
using Microsoft.Extensions.Logging.Abstractions;
using Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

public sealed class LauncherTests : IDisposable
{
    // A copy of sleep under a name of its own, so only processes started here match it.
    private readonly string _name = "tpc" + Guid.NewGuid().ToString("N")[..10];
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Each folder gets a copy with the same file name. The processes then share a name and differ
    /// only in path. This needs /bin/sleep, so it runs only on Unix.
    /// </summary>
    private string CopyChild(string folder)
    {
        var path = Path.Combine(_root, folder, _name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.Copy("/bin/sleep", path);
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    /// <summary>
    /// The cleanup mutex is named after this test's copy, so tests do not block each other. "30"
    /// keeps sleep alive for 30 seconds, longer than any step here waits.
    /// </summary>
    private SingletonApplicationLauncher Launcher(string path) =>
        new SingletonApplicationLauncherBuilder(_name, path).SetCleanupMutexName(_name).SetCheckIsTrustedAssemblyFile(false)
            .AddCommandLineArgument("30").Build();

    [Fact]
    public void StartsOneCopyAndKillsSameNameProcessesFromOtherPaths()
    {
        var first = CopyChild("a");
        var second = CopyChild("b");

        Launcher(second).EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(5));
        var old = Assert.Single(Launcher(second).GetInstancesCurrentlyRunning());
        Assert.Equal(second, old.Path);

        var launcher = Launcher(first);
        // Starting the copy from folder a ends the one from folder b.
        launcher.EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(5));
        Assert.True(old.Process.WaitForExit(5000));
        // A second call finds the copy already running and starts no other.
        launcher.EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(5));
        var running = Assert.Single(launcher.GetInstancesCurrentlyRunning());
        Assert.Equal(first, running.Path);
        Assert.Empty(launcher.GetOtherInstancesCurrentlyRunning());

        // Seen from path b, the copy from a is another instance and is killed.
        Assert.True(Launcher(second).KillOtherInstances());
        Assert.True(running.Process.WaitForExit(5000));
    }

    [Fact]
    public void RefusesMissingAndUntrustedExecutables()
    {
        var missing = Path.Combine(_root, "none", _name);
        Assert.Throws<FileNotFoundException>(() => Launcher(missing).EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(1)));

        // The signature check is on by default and the host's stand-in trusts no file.
        var exe = CopyChild("a");
        var launcher = new SingletonApplicationLauncherBuilder(_name, exe).SetCleanupMutexName(_name).Build();
        Assert.Throws<UnauthorizedAccessException>(() => launcher.EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(1)));
        Assert.Empty(launcher.GetInstancesCurrentlyRunning());
    }

    [Fact]
    public void WaitsForTheCleanupMutexUntilTheDeadline()
    {
        var exe = CopyChild("a");
        using var held = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        // The mutex is owned by the thread that created it and must be released on that same
        // thread. So the holder waits on its own thread until released.
        var holder = new Thread(() =>
        {
            using var mutex = new Mutex(true, _name);
            held.Set();
            release.Wait();
            mutex.ReleaseMutex();
        });
        holder.Start();
        held.Wait();

        // The deadline passes while the mutex is held, so nothing is started and nothing can be
        // killed.
        Launcher(exe).EnsureServiceProcessIsRunning(DateTime.UtcNow.AddMilliseconds(300));
        Assert.Empty(Launcher(exe).GetInstancesCurrentlyRunning());
        Assert.False(Launcher(exe).KillOtherInstances());

        release.Set();
        holder.Join();
    }

    [Fact]
    public void SingleInstanceManagerTellsWhetherTheApplicationMutexIsFree()
    {
        var manager = new MutexSingleInstanceManager(NullLogger<MutexSingleInstanceManager>.Instance);
        var mutexName = _name + "app";
        var state = ApplicationExecutionState.NotRunningYet;
        // Run on another thread, because a thread that already owns the named mutex would simply
        // acquire it again.
        var thread = new Thread(() => state = new MutexSingleInstanceManager(NullLogger<MutexSingleInstanceManager>.Instance)
            .EnsureRunningAsSingleInstance(_name, mutexName, true));

        Assert.Equal(ApplicationExecutionState.NotRunningYet, manager.EnsureRunningAsSingleInstance(_name, mutexName, true));
        thread.Start();
        thread.Join();
        Assert.Equal(ApplicationExecutionState.SameInstanceAlreadyRunning, state);
    }

    public void Dispose()
    {
        // Copies still running from a failed test are found by the unique name and killed.
        foreach (var process in Process.GetProcessesByName(_name))
        {
            process.Kill();
        }

        Directory.Delete(_root, true);
    }
}
