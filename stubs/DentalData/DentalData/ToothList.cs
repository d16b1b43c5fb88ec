// Stand-in for the CAD host's DentalData.ToothList: a list of teeth.
namespace DentalData
{
    public class ToothList : List<Tooth>
    {
        public ToothList(IEnumerable<Tooth> teeth) : base(teeth)
        {
        }

        /// <summary>Whether both lists hold the same teeth (in any order).</summary>
        public static bool AreEqual(List<Tooth> a, List<Tooth> b)
            => a != null && b != null && a.Count == b.Count && a.All(b.Contains) && b.All(a.Contains);
    }
}
