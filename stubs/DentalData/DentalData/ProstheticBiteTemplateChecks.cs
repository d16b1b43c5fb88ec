// Stand-in for the CAD host's DentalData.ProstheticBiteTemplateChecks: the bite template device IDs the teeth were ordered with.
namespace DentalData;

public static class ProstheticBiteTemplateChecks
{
    public static string GetGothicArchTracerID(this List<Tooth> teeth)
        => teeth?.Select(t => t.GothicArchTracerID).FirstOrDefault(id => !string.IsNullOrEmpty(id));

    // The stand-in holds no tracer registration setting of the teeth, so no mode.
    public static GothicArchTracerMode GetGothicArchTracerMode(this List<Tooth> teeth) => GothicArchTracerMode.None;

    public static string GetOcclusalPlaneRegistrationDeviceID(this List<Tooth> teeth)
        => teeth?.Select(t => t.OcclusalPlaneRegistrationDeviceID).FirstOrDefault(id => !string.IsNullOrEmpty(id));
}
