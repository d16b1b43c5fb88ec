namespace DentalProcessorControls.GothicArchTracer.Services;

/// <summary>
/// Singleton implementation of the <see cref="IGothicArchTracerRegistrationConfigService"/> interface.
/// </summary>
public class GothicArchTracerRegistrationConfigService : IGothicArchTracerRegistrationConfigService
{
    /// <summary>
    /// Gets the default instance of the <see cref="GothicArchTracerRegistrationConfigService"/> class.
    /// </summary>
    public static GothicArchTracerRegistrationConfigService DefaultInstance { get; } = new();

    /// <summary>
    /// The constructor is private, so DefaultInstance is the only instance. Its properties keep no
    /// state. Each get reads ApplicationSettings again, so a changed setting shows up on the next
    /// access. Registration3DSettingsConfiguration builds a new object on every access. Its last
    /// three arguments are all doubles, so swapping them would compile without error.
    /// </summary>
    private GothicArchTracerRegistrationConfigService()
    {
    }

    /// <summary>
    /// Gets a value indicating whether the gothic arch tracer registration should approximate an additional reference point by default.
    /// </summary>
    public bool GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault =>
        Config.ApplicationSettings.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault;

    /// <summary>
    /// Gets a value indicating whether the gothic arch tracer automatic registration should update the view during registration.
    /// </summary>
    public bool GothicArchTracerAutoRegistrationUpdateViewEnabled =>
        Config.ApplicationSettings.GothicArchTracerAutoRegistrationUpdateViewEnabled;

    /// <summary>
    /// Gets a value indicating whether the gothic arch tracer registration should not use vertex coloring by default.
    /// </summary>
    public bool GothicArchTracerRegistrationDoNotUseVertexColoringByDefault =>
        Config.ApplicationSettings.GothicArchTracerRegistrationDoNotUseVertexColoringByDefault;

    /// <summary>
    /// Gets the distance threshold (in mm) for point selection during the gothic arch tracer registration.
    /// </summary>
    public double GothicArchTracerRegistrationPointSelectionDistanceThreshold =>
        Config.ApplicationSettings.GothicArchTracerRegistrationPointSelectionDistanceThreshold;

    /// <summary>
    /// Gets a value indicating whether the registration point selection should be visualized as labels.
    /// </summary>
    public bool GothicArchTracerRegistrationShowDescriptionForUserSelectedPoints =>
        Config.ApplicationSettings.GothicArchTracerRegistrationShowDescriptionForUserSelectedPoints;

    /// <summary>
    /// Gets number of iterations of LM algorithm for 3d registration.
    /// </summary>
    public int GothicArchTracerRegistration3DSettingsNIterations =>
        Config.ApplicationSettings.GothicArchTracerRegistration3DSettingsNIterations;

    /// <summary>
    /// Gets the error threshold (mm) used to stop the refinement process for Gothic Arch Tracer 3D registration.
    /// </summary>
    public double GothicArchTracerRegistration3DSettingsStopError =>
        Config.ApplicationSettings.GothicArchTracerRegistration3DSettingsStopError;

    /// <summary>
    /// Gets the maximum allowed error (mm) during registration for Gothic Arch Tracer 3D registration.
    /// </summary>
    public double GothicArchTracerRegistration3DSettingsMaxDistance =>
        Config.ApplicationSettings.GothicArchTracerRegistration3DSettingsMaxDistance;

    /// <summary>
    /// Gets the minimum required overlap ratio between target and reference scanning for Gothic Arch Tracer 3D registration.
    /// </summary>
    public double GothicArchTracerRegistration3DSettingsOverlapFactor =>
        Config.ApplicationSettings.GothicArchTracerRegistration3DSettingsOverlapFactor;

    /// <summary>
    /// Gets all configuration parameter for the 3d registration.
    /// </summary>
    public Registration3DSettingsConfig Registration3DSettingsConfiguration => new(
        GothicArchTracerRegistration3DSettingsNIterations,
        GothicArchTracerRegistration3DSettingsStopError,
        GothicArchTracerRegistration3DSettingsMaxDistance,
        GothicArchTracerRegistration3DSettingsOverlapFactor);
}
