namespace Welnodor.ThirdPartyConnector.Common.Wcf;

public sealed class ThirdPartyConnectorInfo
{
    /// <summary>
    /// Marker with no process and no port. It is a shared instance with public setters, so changing
    /// it affects every user.
    /// </summary>
    public static ThirdPartyConnectorInfo Terminated { get; } = new()
    {
        ProcessId = null,
        ProcessName = string.Empty,
        ProcessPath = string.Empty,
        ServicePort = null
    };

    public int? ProcessId { get; set; }
    public int? ServicePort { get; set; }
    public string ProcessName { get; set; } = string.Empty;
    public string ProcessPath { get; set; } = string.Empty;
    public WcfBindingType? BindingType { get; set; }
}
