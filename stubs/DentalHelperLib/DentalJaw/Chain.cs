// Stand-in for the CAD host's DentalJaw.Chain: a chain of teeth through the arch.
namespace DentalJaw
{
    public class Chain
    {
        public List<ToothMFC> Teeth { get; } = new List<ToothMFC>();

        public List<ToothMFC> getOrderedTeeth() => Teeth;
    }
}
