// Stand-in for the CAD host's preparation margin as a scene exports it: its points, name and whether detection made it.
using DentalBaseDotNet;

namespace DentalData
{
    public class PreparationMarginExport
    {
        public Tooth Tooth { get; set; }
        public List<Vec3> VectorPoints { get; set; } = new();
        public string Name { get; set; }
        public bool IsFromDetection { get; set; }
    }
}
