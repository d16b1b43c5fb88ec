// Stand-in for the host's value of a dependent parameter (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.DependentParamTextValue).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class DependentParamTextValue
    {
        public string ShortName { get; set; }

        // The parent value this one is offered for; null: offered for any.
        public string ParentValue { get; set; }

        public DependentParamValueGroup ValueGroup { get; set; }
    }
}
