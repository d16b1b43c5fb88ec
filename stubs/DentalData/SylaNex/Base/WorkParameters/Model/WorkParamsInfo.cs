// Stand-in for the host's material configuration (SylaNex.Base.WorkParameters.Model.WorkParamsInfo): the work types, materials and treatment parameters it is given.
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment;

namespace SylaNex.Base.WorkParameters.Model
{
    public class WorkParamsInfo
    {
        public List<WorkType> WorkTypes { get; } = new List<WorkType>();
        public List<Material> Materials { get; } = new List<Material>();
        public List<TextualTreatmentParameter> TreatmentParameters { get; } = new List<TextualTreatmentParameter>();
    }
}
