// Stand-in for the CAD host's DentalData.Tooth: one tooth position and its parts.
namespace DentalData
{
    public class Tooth
    {
        public int ToothNumber { get; set; }

        public List<ToothPart> Parts { get; } = new List<ToothPart>();
    }
}
