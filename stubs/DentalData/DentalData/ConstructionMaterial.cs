// Stand-in for the CAD host's DentalData.ConstructionMaterial: a material a restoration is designed for.
namespace DentalData
{
    public class ConstructionMaterial
    {
        public string Name { get; set; }

        public string MaterialDisplayName { get; set; }
    }
}
