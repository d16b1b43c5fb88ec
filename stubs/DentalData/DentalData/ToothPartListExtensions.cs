// Stand-in for the CAD host's DentalData.ToothPartListExtensions: lookups in a list of tooth parts.
namespace DentalData;

public static class ToothPartListExtensions
{
    // The part that shows the scene's image; null when the parts hold none.
    public static ToothPart GetScene(this IEnumerable<ToothPart> parts) => parts?.FirstOrDefault(p => p.PartType == ToothPartType.SceneImage);
}
