// Stand-in for the host's numeric tooth parameter definition (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.NumericParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class NumericParameter
    {
        public string ShortName { get; set; }
        public double DefaultValue { get; set; }
        public List<DependentTextualParameter> DependentParameters { get; } = new List<DependentTextualParameter>();
    }
}
