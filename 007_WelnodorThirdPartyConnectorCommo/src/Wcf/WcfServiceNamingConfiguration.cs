namespace Welnodor.ThirdPartyConnector.Common.Wcf;

/// <summary>
/// Names default to empty. Which binding name is used depends on the effective binding type.
/// </summary>
public record WcfServiceNamingConfiguration
{
    public string EndpointName { get; init; } = string.Empty;
    public string NetTcpBindingName { get; init; } = string.Empty;
    public string NetNamedPipeBindingName { get; init; } = string.Empty;
}
