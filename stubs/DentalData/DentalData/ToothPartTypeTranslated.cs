// Stand-in for the CAD host's DentalData.ToothPartTypeTranslated, a part type shown with its translated name.
namespace DentalData;

public class ToothPartTypeTranslated
{
    public ToothPartTypeTranslated(ToothPartType toothPartType)
    {
        ToothPartType = toothPartType;
    }

    public ToothPartType ToothPartType { get; }
    public static List<ToothPartTypeTranslated> FromList(IEnumerable<ToothPartType> toothPartTypes) => toothPartTypes.Select(t => new ToothPartTypeTranslated(t)).ToList();
}
