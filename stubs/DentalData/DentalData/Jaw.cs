// Stand-in for the CAD host's DentalData.Jaw: the teeth and parts of a dental project.
namespace DentalData;

public class Jaw : IJaw
{
    public List<Tooth> Teeth { get; set; } = new();

    public IEnumerable<ToothPart> AllParts() => Teeth.SelectMany(t => t.Parts).Distinct();
    public IEnumerable<ToothPart> AllPartsOfType(ToothPartType type) => AllParts().Where(p => p.PartType == type);
    public IEnumerable<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types) => AllParts().Where(p => types.Contains(p.PartType));
    public IEnumerable<ToothPart> AllPartsOfTypes(IEnumerable<ToothPartType> types) => AllPartsOfType(types);
}
