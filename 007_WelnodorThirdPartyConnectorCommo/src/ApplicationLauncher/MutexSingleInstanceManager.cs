/*
 * Decides at startup whether this process may run, using a named mutex as the first check and a
 * process launcher as the fallback. If the mutex can be taken, the process is not running yet. If
 * it cannot, the launcher looks for other running instances of the same process name and path. It
 * can kill those instances and then try to take the mutex a second time.
 */
using Microsoft.Extensions.Logging;
using DentalConfig.Utils.Threading;

namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher
{
    /// <summary>
    /// This uses the mutex pattern to ensure only one instance of the application is running at any time.
    /// Please send the same mutex name to the dotnet host.
    /// </summary>
    public class MutexSingleInstanceManager : ISingleInstanceManager
    {
        private readonly ILogger<MutexSingleInstanceManager> _logger;

        /// <summary>
        /// MutexHelper.GetMutex can assign this field through its ref argument, so the mutex stays
        /// referenced for as long as this manager lives.
        /// </summary>
        private Mutex? _applicationLifetimeMutex;

        public MutexSingleInstanceManager(ILogger<MutexSingleInstanceManager> logger)
        {
            _logger = logger;
        }

        public ApplicationExecutionState EnsureRunningAsSingleInstance(string processName, string applicationMutexName, bool killOtherInstancesWhenStartingANewOne)
        {
            // The wait time passed is a zero TimeSpan (default(TimeSpan)).
            if (MutexHelper.GetMutex(applicationMutexName, ref _applicationLifetimeMutex, default(TimeSpan)))
            {
                _logger.LogDebug("Got mutex. DSCoreConnector is not running yet.");
                return ApplicationExecutionState.NotRunningYet;
            }

            // When Environment.ProcessPath is null, the launcher gets an empty path.
            var processPath = Environment.ProcessPath ?? string.Empty;
            // The launcher does not check whether the assembly file is trusted.
            var launcher = new SingletonApplicationLauncherBuilder(processName, processPath).WithLogger(_logger).SetCheckIsTrustedAssemblyFile(false).Build();

            // Another process holds the mutex, but the launcher sees no other instances. The
            // holder is treated as this same instance, and nothing is killed.
            if (launcher.GetOtherInstancesCurrentlyRunning().Count == 0)
            {
                _logger.LogInformation("The same instance of DSCoreConnector ({path}) is already running. Not starting a new one.", processPath);
                return ApplicationExecutionState.SameInstanceAlreadyRunning;
            }

            if (killOtherInstancesWhenStartingANewOne)
            {
                var stopped = launcher.KillOtherInstances();

                if (!stopped)
                {
                    _logger.LogError("Could not stop all other instances.");
                    return ApplicationExecutionState.DifferentInstanceCurrentlyRunning;
                }

                // The mutex is retried only after the kill reports success. If this retry fails
                // too, control falls through to the final DifferentInstanceCurrentlyRunning
                // result.
                if (MutexHelper.GetMutex(applicationMutexName, ref _applicationLifetimeMutex, default(TimeSpan)))
                {
                    _logger.LogInformation("Got mutex on second try. DSCoreConnector is not running yet.");
                    return ApplicationExecutionState.NotRunningYet;
                }
            }

            _logger.LogError("A different instance of DSCoreConnector is already running.");
            return ApplicationExecutionState.DifferentInstanceCurrentlyRunning;
        }
    }
}
