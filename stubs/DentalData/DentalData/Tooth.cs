// Stand-in for the CAD host's DentalData.Tooth: one tooth position and its parts.
namespace DentalData
{
    public class Tooth
    {
        public Tooth()
        {
        }

        public Tooth(int toothNumber)
        {
            ToothNumber = toothNumber;
        }

        public Jaw Jaw { get; set; }

        public ReconstructionType ReconstructionType { get; set; }

        public int ToothNumber { get; set; }

        public List<ToothPart> Parts { get; } = new List<ToothPart>();
    }
}
