namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection.Filtering.Models;

/// <summary>
/// Starts with no connection type and no platform size chosen, and the inherited predicate accepts
/// every config until a new one is assigned.
/// </summary>
public class ConnectionFilterModel : ImplantConfigFilterModelBase
{
    /// <summary>
    /// The type of connection.
    /// Currently includes conical and non conical.
    /// </summary>
    public ImplantConnectionModel? ImplantConnection { get; set; } = null;
    
    /// <summary>
    /// The size of the platform on the abutment (restoration) that is touching the implants's platform.
    /// </summary>
    public ImplantConnectionPlatformSizeModel? PlatformSize { get; set; } = null;

    public ConnectionFilterModel() : base(canBeDisabled: true) { }
}
