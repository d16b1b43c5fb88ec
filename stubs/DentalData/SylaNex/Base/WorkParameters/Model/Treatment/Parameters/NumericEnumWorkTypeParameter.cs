// Stand-in for the host's numeric enum parameter of a work definition with its default (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.NumericEnumWorkTypeParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class NumericEnumWorkTypeParameter
    {
        public NumericParameter Parameter { get; set; }
        public DoubleEnumValue Value { get; set; }
        public string ShortName => Parameter.ShortName;
    }
}
