// Stand-in for the CAD host's DentalData.ToothPartAxesHolder, a tooth part offered with its axes.
namespace DentalData;

public class ToothPartAxesHolder
{
    public ToothPartAxesHolder(ToothPart toothPart)
    {
        ToothPart = toothPart;
    }

    public ToothPart ToothPart { get; }

    // One holder per part, in the parts' order.
    public static List<ToothPartAxesHolder> ToothPartsToToothPartAxesHolders(List<ToothPart> parts, bool occlusal) =>
        parts.Select(p => new ToothPartAxesHolder(p)).ToList();
}
