// Stand-in for the host's textual tooth parameter definition (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.TextualParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class TextualParameter
    {
        public string ShortName { get; set; }
        public string Description { get; set; }
        public List<ParamTextValue> Values { get; } = new List<ParamTextValue>();
        public List<DependentTextualParameter> DependentParameterList { get; } = new List<DependentTextualParameter>();
    }
}
