// Stand-in for the host's construction on one tooth awaiting a material (SylaNex.DentalObjects.Model.Constructions.ToothConstruction).
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.DentalObjects.Model.Constructions
{
    public class ToothConstruction
    {
        public ToothConstruction(int toothNumber, string workTypeName)
        {
            ToothNumber = toothNumber;
            WorkTypeName = workTypeName;
        }

        public int ToothNumber { get; }
        public string WorkTypeName { get; }
        public IReadOnlyList<WorkDefinition> AvailableMaterials { get; set; }
    }
}
