/*
 * Keeps one executable path running among processes that share a process name.
 * EnsureServiceProcessIsRunning checks that the file exists and hands off to a core routine. That
 * routine, inside a mutex region obtained through MutexHelper, lists the processes with that name,
 * kills the ones whose main module path differs from the configured path, and starts a new
 * instance when needed. When MutexHelper.GetMutex returns false, the core sleeps and calls itself
 * again until the UTC deadline passes. KillOtherInstances runs the same kill step under the same
 * mutex field but starts nothing. Both methods release the mutex in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading;

using Welnodor.ThirdPartyConnector.Common.EnumerableExtensions;

using JetBrains.Annotations;

using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

public class SingletonApplicationLauncher {
    #region Fields and Properties

    protected readonly ILogger _logger;

    private readonly string _applicationPath;
    private readonly List<string> _commandLineArguments;
    private readonly object _streamDataToStartingApplication;
    private readonly bool _checkIsTrustedAssemblyFile;
    /// <summary>
    /// Filled through the ref parameter of MutexHelper.GetMutex and cleared through
    /// MutexHelper.ReleaseMutex. KillOtherInstances and EnsureServiceProcessIsRunningCore write
    /// this same field, so concurrent calls on one launcher share it.
    /// </summary>
    private Mutex _applicationRunningMutex = null;
    /// <summary>
    /// When MutexHelper.GetMutex returns false for this name, the code treats another instance as
    /// busy with cleanup and either gives up or retries.
    /// </summary>
    private readonly string _oldProcessCleanupMutexName;
    private readonly string _processName;
    /// <summary>
    /// Prefix placed before every "{traceId}" message. It is either empty or ends in exactly one
    /// space.
    /// </summary>
    private readonly string _traceStr;

    #endregion Fields and Properties

    #region Constructors and Destructors

    public SingletonApplicationLauncher(ILogger logger,
                                        string oldProcessCleanupMutexName,
                                        string applicationPath,
                                        string processName,
                                        string traceStr,
                                        List<string> commandLineArguments,
                                        object streamDataToStartingApplication,
                                        bool checkIsTrustedAssemblyFile) {
        _logger = logger;
        _oldProcessCleanupMutexName = oldProcessCleanupMutexName;
        _applicationPath = applicationPath;
        _processName = processName;
        _commandLineArguments = commandLineArguments;
        _streamDataToStartingApplication = streamDataToStartingApplication;
        _checkIsTrustedAssemblyFile = checkIsTrustedAssemblyFile;

        // Normalises the prefix so log templates read cleanly. For example, "job42   " becomes
        // "job42 ", while null or whitespace becomes empty and adds nothing.
        if (string.IsNullOrWhiteSpace(traceStr)) {
            _traceStr = string.Empty;
        } else {
            _traceStr = traceStr.TrimEnd() + " ";
        }
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators

    /// <param name="deadline"> 
    /// Absolute point in time in UTC. No new process spawns will be initiated after this DateTime has passed.
    /// Function exits if deadline is passed with the then running instances. 
    /// </param>
    public void EnsureServiceProcessIsRunning(DateTime deadline) {
        _logger.LogDebug("Starting service if not already running...");

        // Checked before any mutex is taken, so a missing file fails fast with
        // FileNotFoundException and no process is killed.
        if (!File.Exists(_applicationPath)) {
            _logger.LogError("{traceId}Could not find executable at '{applicationPath}'.", _traceStr, _applicationPath);
            throw new FileNotFoundException("Unable to locate executable at: " + _applicationPath);
        }

        // The list of instances returned by the core is discarded here.
        EnsureServiceProcessIsRunningCore(deadline);
    }

    /// <summary>
    /// Returns false without waiting when the mutex is not obtained, and also when any kill fails.
    /// Returns true when no process at another path runs or all such processes were killed.
    /// </summary>
    public bool KillOtherInstances() {
        if (!MutexHelper.GetMutex(_oldProcessCleanupMutexName, ref _applicationRunningMutex)) {
            _logger.LogDebug("{traceId}A different instance is currently cleaning up.", _traceStr);
            return false;
        }

        try {
            // Keeps only processes whose path differs, ignoring case, from the configured
            // executable path.
            var runningInstances = GetOtherConnecorInstancesCurrentlyRunning(GetInstancesCurrentlyRunning(), _applicationPath);
            if (runningInstances.Count == 0) {
                _logger.LogDebug("{traceId}No other instances already running.", _traceStr);
                return true;
            }

            var killed = TryKillProcesses(runningInstances.Select(t => t.Process));
            if (!killed) {
                _logger.LogError("{traceId}Could not stop all running instances. Not starting new instance.", _traceStr);
                return false;
            }

            return true;
        } finally {
            MutexHelper.ReleaseMutex(ref _applicationRunningMutex);
        }
    }

    public List<RunningInstance> GetInstancesCurrentlyRunning() {
        try {
            var processes = Process.GetProcessesByName(_processName);

            // Processes whose main module cannot be read, or whose file name is null or empty,
            // are skipped. Any other exception discards the whole result and yields an empty list,
            // which EnsureServiceProcessIsRunningCore reads as nothing running.
            return processes.Select(p => new RunningInstance {
                                Path = TryGetMainModuleFileName(p),
                                Process = p,
                                ProcessId = p.Id,
                            })
                            .Where(i => !string.IsNullOrEmpty(i.Path))
                            .ToList();
        } catch (Exception ex) {
            ErrorReporting.HandleException(ex);
            _logger.LogError("{traceId}Failed to get the running application instances. {exception}", _traceStr, ex);
            return [];
        }
    }

    /// <summary>
    /// Does in one pass what GetInstancesCurrentlyRunning followed by
    /// GetOtherConnecorInstancesCurrentlyRunning does, but compares paths with OrdinalIgnoreCase.
    /// </summary>
    public List<RunningInstance> GetOtherInstancesCurrentlyRunning() {
        try {
            var processes = Process.GetProcessesByName(_processName);
            return processes
                   .Select(p => new RunningInstance {
                        Path = TryGetMainModuleFileName(p),
                        Process = p,
                        ProcessId = p.Id,
                    })
                   .Where(i => !string.IsNullOrEmpty(i.Path) && !i.Path.Equals(_applicationPath, StringComparison.OrdinalIgnoreCase))
                   .ToList();
        } catch (Exception ex) {
            ErrorReporting.HandleException(ex);
            _logger.LogError("{traceId}Failed to get other running application instances. {exception}", _traceStr, ex);
            return [];
        }
    }

    #endregion Public Methods and Operators

    #region Methods

    /// <summary>
    /// Reading MainModule can throw, for example when access to the process is denied. Any
    /// exception becomes null, so the callers' filters drop that process.
    /// </summary>
    private static string TryGetMainModuleFileName(Process p) {
        try {
            return p.MainModule?.FileName;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Returns the instances believed to be running after the attempt, including a newly started
    /// one.
    /// </summary>
    private List<RunningInstance> EnsureServiceProcessIsRunningCore(DateTime deadline) {
        if (MutexHelper.GetMutex(_oldProcessCleanupMutexName, ref _applicationRunningMutex)) {
            try {
                _logger.LogInformation("STARTING...");
                var instancesCurrentlyRunning = GetInstancesCurrentlyRunning();
                // Nothing with this process name runs (or listing failed), so a new instance is
                // started and returned as the only entry.
                if (instancesCurrentlyRunning.Count == 0) {
                    _logger.LogDebug("{traceId}No instances already running. Starting new instance.", _traceStr);
                    var runningInstance = StartNextInstance(_applicationPath);
                    instancesCurrentlyRunning.Add(runningInstance);
                    return instancesCurrentlyRunning;
                }

                var differentInstances = GetOtherConnecorInstancesCurrentlyRunning(instancesCurrentlyRunning, _applicationPath);
                // Every running copy is at our own path, so nothing is killed or started.
                if (differentInstances.Count == 0) {
                    _logger.LogDebug("{traceId}Our instance is the only one currently running.", _traceStr);
                    return instancesCurrentlyRunning;
                }

                var killed = TryKillProcesses(differentInstances.Select(t => t.Process));
                // If any kill failed, nothing is started, and the list is returned as it was read,
                // which may still include processes that were killed.
                if (!killed) {
                    _logger.LogError("{traceId}Could not stop all running instances. Not starting new instance.", _traceStr);
                    return instancesCurrentlyRunning;
                }

                // Removes entries by path rather than by process id. For example, with C:\A\x.exe
                // and D:\B\x.exe running and D:\B\x.exe configured, every C:\A\x.exe entry is
                // dropped and D:\B\x.exe is kept.
                instancesCurrentlyRunning.RemoveAll(instance => differentInstances.Any(killedInstance => string.Equals(killedInstance.Path, instance.Path, StringComparison.InvariantCultureIgnoreCase)));

                _logger.LogDebug("{traceId}Killed running instances and will start new one.", _traceStr);
                // A new instance is started even when an instance at our own path is still in the
                // list.
                var newRunningInstance = StartNextInstance(_applicationPath);
                instancesCurrentlyRunning.Add(newRunningInstance);

                return instancesCurrentlyRunning;
            } finally {
                MutexHelper.ReleaseMutex(ref _applicationRunningMutex);
            }
        } else {
            // Each failed attempt costs 100 ms and one more recursive call. A deadline two seconds
            // away allows about 20 retries before giving up.
            int millisecondsToWait = 100;
            _logger.LogInformation("{traceId}Tried to spawn two processes at the same time. Waiting {millisecondsToWait}ms before trying again.", _traceStr, millisecondsToWait);
            Thread.Sleep(millisecondsToWait);

            // Compared with DateTime.UtcNow, so the deadline must be in UTC. The check follows the
            // sleep, so a deadline already past still waits 100 ms once and then returns the
            // current list without starting anything.
            if (DateTime.UtcNow < deadline) {
                return EnsureServiceProcessIsRunningCore(deadline);
            } else {
                _logger.LogError("{traceId}Deadline has been reached. No longer trying to start process.", _traceStr);
                return GetInstancesCurrentlyRunning();
            }
        }
    }

    /// <summary>
    /// Finds all instances running with the same name as Our Instance but different Location
    /// </summary>
    public static List<RunningInstance> GetOtherConnecorInstancesCurrentlyRunning(
        List<RunningInstance> RunningInstances,
        string ourInstancePath) {
        // A null or empty list yields a new empty list. Entries with a null Path count as other
        // instances, because they never equal the path.
        if (RunningInstances.IsNullOrEmpty())
            return new();

        return RunningInstances
               .Where(t => !string.Equals(ourInstancePath, t.Path, StringComparison.InvariantCultureIgnoreCase))
               .ToList();
    }

    /// <summary>
    /// Tries every process even after one fails, skips null entries, and returns false if any Kill
    /// or WaitForExit threw. WaitForExit has no timeout, so this blocks until each killed process
    /// ends.
    /// </summary>
    private bool TryKillProcesses(IEnumerable<Process> processes) {
        var success = true;
        foreach (var process in processes) {
            if (process == null) continue;
            try {
                process.Kill();
                process.WaitForExit();
            } catch (Exception ex) {
                _logger.LogError("{traceId}Failed to close Process {processName} {processId} {processFileName}\n{exception}", _traceStr, process.ProcessName, process.Id, process.MainModule?.FileName, ex);
                success = false;
            }
        }

        return success;
    }

    private RunningInstance StartNextInstance([NotNull][PathReference] string exe) {
        // Arguments are joined with single spaces and not quoted. An argument that contains a
        // space reaches the new process as separate words.
        var commandLineArgumentsJoined = string.Join(' ', _commandLineArguments);
        // The working directory is the executable's folder, and stdin is redirected only when
        // there is data to stream to the new process.
        var psi = new ProcessStartInfo(exe, commandLineArgumentsJoined) {
            WorkingDirectory = Path.GetDirectoryName(exe),
            RedirectStandardInput = _streamDataToStartingApplication != null,
        };

        _logger.LogInformation("{traceId}Starting application: {executable} {args}", _traceStr, exe, commandLineArgumentsJoined);
        // Runs before Process.Start, so an executable rejected by DynamicFileRetriever is never
        // launched and the caller gets UnauthorizedAccessException.
        if (_checkIsTrustedAssemblyFile && !DynamicFileRetriever.CheckTrustedExeOrDllCertificateOnFile(exe)) {
            _logger.LogWarning("{traceId}Failed to provide check for trustiness of the assembly on startup {executable}", _traceStr, exe);
            throw new UnauthorizedAccessException("Assembly is not trusted, CheckTrustedExeOrDllCertificateOnFile failed");
        }

        var process = Process.Start(psi);
        if (process == null) {
            _logger.LogError("Could not start process.");
            throw new Exception("Could not start process: " + exe);
        }

        // Writes the data as XML to the child's stdin. Disposing the base stream closes the input,
        // so the child sees end of input. A failure here is only logged, and the started process
        // is still returned.
        if (_streamDataToStartingApplication != null) {
            try {
                using var stream = process.StandardInput.BaseStream;
                XmlHelper.SerializeToXml(stream, _streamDataToStartingApplication);
            } catch (Exception ex) {
                _logger.LogWarning("{traceId}Failed to provide metadata on startup. {exception}", _traceStr, ex);
            }
        }

        // Path is the executable path as passed in, not the module path read back from the
        // process.
        return new RunningInstance {
            Path = exe,
            Process = process,
            ProcessId = process.Id,
        };
    }

    #endregion Methods
}
