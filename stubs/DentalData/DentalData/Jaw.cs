// Stand-in for the CAD host's DentalData.Jaw: one jaw and its teeth.
namespace DentalData
{
    public class Jaw
    {
        public List<Tooth> Teeth { get; } = new List<Tooth>();
    }
}
