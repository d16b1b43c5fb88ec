// Stand-in for the host's treatment parameter with its value (SylaNex.DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter).
using SylaNex.Base.WorkParameters.Model.Treatment;

namespace SylaNex.DataAccess.Model.Treatment.TreatmentParameters
{
    public class ValuedTextualTreatmentParameter
    {
        public TextualTreatmentParameter Parameter { get; set; }
        public string ParameterString { get; set; }
        public string ValueString { get; set; }
        public string ShortName => Parameter?.ShortName ?? ParameterString;
    }
}
