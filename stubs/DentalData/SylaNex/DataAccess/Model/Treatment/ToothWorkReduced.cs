// Stand-in for the CAD host's reduced tooth work of a treatment list entry (SylaNex.DataAccess.Model.Treatment.ToothWorkReduced).
namespace SylaNex.DataAccess.Model.Treatment
{
    public class ToothWorkReduced
    {
        public string ToothId { get; set; }
        public string WorkTypeString { get; set; }
    }
}
