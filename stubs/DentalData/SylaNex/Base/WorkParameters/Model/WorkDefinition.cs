// Stand-in for the host's work definition (SylaNex.Base.WorkParameters.Model.WorkDefinition): a work type with one material and the parameters it declares.
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;

namespace SylaNex.Base.WorkParameters.Model
{
    public class WorkDefinition
    {
        public WorkType WorkType { get; set; }
        public Material Material { get; set; }
        public List<NumericWorkTypeParameter> NumericParams { get; } = new List<NumericWorkTypeParameter>();
        public List<NumericEnumWorkTypeParameter> NumericEnumParams { get; } = new List<NumericEnumWorkTypeParameter>();
        public List<TextualWorkTypeParameter> TextualParams { get; } = new List<TextualWorkTypeParameter>();

        public IEnumerable<NumericWorkTypeParameter> GetNumericParams() => NumericParams;
        public IEnumerable<NumericEnumWorkTypeParameter> GetNumericEnumParams() => NumericEnumParams;
        public IEnumerable<TextualWorkTypeParameter> GetTextualParams() => TextualParams;
    }
}
