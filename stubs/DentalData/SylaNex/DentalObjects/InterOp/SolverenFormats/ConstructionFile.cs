// Stand-in for the CAD host's exported construction file (SylaNex.DentalObjects.InterOp.SolverenFormats.ConstructionFile).
namespace SylaNex.DentalObjects.InterOp.SolverenFormats
{
    public class ConstructionFile
    {
        public string Filename { get; set; }

        public string PartName { get; set; }

        public PartType PartType { get; set; }

        public string Material { get; set; }

        public string MaterialName { get; set; }

        public List<Tooth> Teeth { get; set; } = new List<Tooth>();

        public List<int> ToothNumbers => Teeth.Select(t => t.Number).ToList();

        // The distinct colours given to the teeth, in tooth order.
        public List<string> GetToothColors() => Teeth.Select(t => t.Color).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
    }
}
