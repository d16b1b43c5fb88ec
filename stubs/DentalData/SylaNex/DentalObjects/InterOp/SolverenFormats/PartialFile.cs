// Stand-in for the CAD host's exported partial framework file (SylaNex.DentalObjects.InterOp.SolverenFormats.PartialFile).
namespace SylaNex.DentalObjects.InterOp.SolverenFormats
{
    public class PartialFile
    {
        public string FileName { get; set; }

        public string Material { get; set; }

        public string MaterialName { get; set; }
    }
}
