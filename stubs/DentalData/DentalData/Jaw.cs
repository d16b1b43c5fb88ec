// Stand-in for the CAD host's DentalData.Jaw: one jaw and its teeth.
namespace DentalData
{
    public class Jaw
    {
        public List<Tooth> Teeth { get; } = new List<Tooth>();

        public bool IsUpperJaw { get; set; }

        public List<DicomScan> DicomHeadScans { get; } = new List<DicomScan>();

        public DentalData.ImplantPlanning.ImplantPlanningData ImplantPlanningData { get; set; } = new DentalData.ImplantPlanning.ImplantPlanningData();

        public Tooth this[int toothNumber] => Teeth.FirstOrDefault(t => t.ToothNumber == toothNumber);

        public void AddTooth(Tooth tooth)
        {
            Teeth.Add(tooth);
            tooth.Jaw = this;
        }

        public void RemoveTooth(Tooth tooth)
        {
            Teeth.Remove(tooth);
        }

        public List<ToothPart> AllParts => Teeth.SelectMany(t => t.Parts).Distinct().ToList();

        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
    }
}
