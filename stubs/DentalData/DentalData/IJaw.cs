// Stand-in for the CAD host's DentalData.IJaw.
namespace DentalData;

public interface IJaw
{
    List<Tooth> Teeth { get; }
    IEnumerable<ToothPart> AllParts();
    IEnumerable<ToothPart> AllPartsOfType(ToothPartType type);
    IEnumerable<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types);
    IEnumerable<ToothPart> AllPartsOfTypes(IEnumerable<ToothPartType> types);
}
