// Stand-in for the host's constructions by source material (SylaNex.DentalObjects.Model.Constructions.ConstructionContainer): one group per source material.
using SylaNex.Import.Common.Model;

namespace SylaNex.DentalObjects.Model.Constructions
{
    public class ConstructionContainer
    {
        public Dictionary<ConstructionGroup, IMaterial> Groups { get; } = new Dictionary<ConstructionGroup, IMaterial>();

        public void AddConstruction(IMaterial material, ToothConstruction construction)
        {
            var group = Groups.FirstOrDefault(g => g.Value.Name == material.Name).Key;
            if (group == null)
                Groups.Add(group = new ConstructionGroup(), material);
            group.Constructions.Add(construction);
        }

        public IMaterial GetMaterialForConstructionGroup(ConstructionGroup group) => Groups.GetValueOrDefault(group);
    }
}
