// Stand-in for the host's treatment-wide parameter (SylaNex.Base.WorkParameters.Model.Treatment.TextualTreatmentParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment
{
    public class TextualTreatmentParameter
    {
        public string ShortName { get; set; }
        public List<TextualTreatmentParameterValue> ParameterValueList { get; } = new List<TextualTreatmentParameterValue>();
        public TextualTreatmentParameterValue DefaultValue { get; set; }
        public TextualTreatmentParameterValue DefaultValueOnBothJaws { get; set; }
    }
}
