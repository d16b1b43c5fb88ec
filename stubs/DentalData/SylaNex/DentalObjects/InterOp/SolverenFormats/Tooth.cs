// Stand-in for the CAD host's tooth of an exported construction (SylaNex.DentalObjects.InterOp.SolverenFormats.Tooth).
namespace SylaNex.DentalObjects.InterOp.SolverenFormats
{
    public class Tooth
    {
        public int Number { get; set; }

        public string Color { get; set; }
    }
}
