// Stand-in for the CAD host's DentalData.ProstheticBiteTemplateChecks: the bite template device IDs the teeth were ordered with.
namespace DentalData;

public static class ProstheticBiteTemplateChecks
{
    public static string GetGothicArchTracerID(this List<Tooth> teeth)
        => teeth?.Select(t => t.GothicArchTracerID).FirstOrDefault(id => !string.IsNullOrEmpty(id));

    public static string GetOcclusalPlaneRegistrationDeviceID(this List<Tooth> teeth)
        => teeth?.Select(t => t.OcclusalPlaneRegistrationDeviceID).FirstOrDefault(id => !string.IsNullOrEmpty(id));
}
