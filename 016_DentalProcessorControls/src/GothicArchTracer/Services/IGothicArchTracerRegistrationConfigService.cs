/*
 * Exposes read-only registration settings. These are default flags for approximating an additional
 * reference point and for skipping vertex coloring, and whether auto-registration updates the
 * view. They also include a distance threshold for point selection, whether user-selected points
 * show description text, and the 3D registration settings.
 */
namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalData.Services;

    public interface IGothicArchTracerRegistrationConfigService
    {
        bool GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault { get; }

        bool GothicArchTracerAutoRegistrationUpdateViewEnabled { get; }

        bool GothicArchTracerRegistrationDoNotUseVertexColoringByDefault { get; }

        double GothicArchTracerRegistrationPointSelectionDistanceThreshold { get; }

        /// <summary>
        /// Whether user-selected points in the GothicArchTracer registration should show description text.
        /// </summary>
        bool GothicArchTracerRegistrationShowDescriptionForUserSelectedPoints { get; }

        Registration3DSettingsConfig Registration3DSettingsConfiguration { get; }
    }
}
