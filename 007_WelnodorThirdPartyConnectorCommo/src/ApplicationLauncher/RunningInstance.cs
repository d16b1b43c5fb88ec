using System.Diagnostics;

namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

/// <summary>
/// Represents a running instance of a <see cref="Process"/>. Is being used to determine if an identical running instance already exists.
/// </summary>
public class RunningInstance
{
    /// <summary>
    /// App path without trailing \
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// The process id of the running process
    /// </summary>
    public int ProcessId { get; set; }

    /// <summary>
    /// The running process
    /// </summary>
    public Process Process { get; set; }
}
