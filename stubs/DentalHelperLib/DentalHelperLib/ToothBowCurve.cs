// Stand-in for the CAD host's DentalHelperLib.ToothBowCurve: points along the dental arch of one jaw.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public static class ToothBowCurve
{
    // The host fits the arch through the teeth; here the centres of the jaw's upper or lower teeth, by tooth number.
    public static List<KeyValuePair<int, Vec3>> Estimate(Jaw jaw, bool upperJaw, Scene scene)
    {
        if (jaw == null)
        {
            return null;
        }
        return jaw.Teeth
            .Where(t => t.IsUpper == upperJaw && t.Center.HasValue)
            .OrderBy(t => t.ToothNumber)
            .Select(t => new KeyValuePair<int, Vec3>(t.ToothNumber, t.Center.Value))
            .ToList();
    }
}
