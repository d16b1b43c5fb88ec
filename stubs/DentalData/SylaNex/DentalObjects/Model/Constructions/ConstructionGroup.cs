// Stand-in for the host's group of constructions that share one material choice (SylaNex.DentalObjects.Model.Constructions.ConstructionGroup).
namespace SylaNex.DentalObjects.Model.Constructions
{
    public class ConstructionGroup
    {
        public List<ToothConstruction> Constructions { get; } = new List<ToothConstruction>();
    }
}
