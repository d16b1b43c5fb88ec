// Stand-in for the CAD host's DentalData.ToothList: a list of teeth.
namespace DentalData
{
    public class ToothList : List<Tooth>
    {
        public ToothList(IEnumerable<Tooth> teeth) : base(teeth)
        {
        }
    }
}
