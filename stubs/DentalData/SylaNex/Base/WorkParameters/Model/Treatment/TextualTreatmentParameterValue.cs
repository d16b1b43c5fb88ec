// Stand-in for the host's treatment parameter value (SylaNex.Base.WorkParameters.Model.Treatment.TextualTreatmentParameterValue).
namespace SylaNex.Base.WorkParameters.Model.Treatment
{
    public class TextualTreatmentParameterValue
    {
        public string ShortName { get; set; }
    }
}
