using DentalConfig;

using Microsoft.Extensions.Logging;


namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

public interface ISingleInstanceManager {
    /// <summary>
    /// Checks if current application is already running and brings the window to focus. 
    /// If it is the first running instance of this process, it will be marked as such.
    /// </summary>
    /// <returns>If the application is already running</returns>
    ApplicationExecutionState EnsureRunningAsSingleInstance(string processName, string applicationMutexName, bool killOtherInstancesWhenStartingANewOne);
}

/// <summary>
/// Result of EnsureRunningAsSingleInstance. NotRunningYet is zero, so it is also the value of a
/// field that was never assigned.
/// </summary>
public enum ApplicationExecutionState {
    NotRunningYet = 0,
    SameInstanceAlreadyRunning = 1,
    DifferentInstanceCurrentlyRunning = 2,
}
