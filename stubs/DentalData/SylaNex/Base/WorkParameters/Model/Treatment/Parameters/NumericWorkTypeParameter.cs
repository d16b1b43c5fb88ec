// Stand-in for the host's numeric parameter of a work definition with default and range (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.NumericWorkTypeParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class NumericWorkTypeParameter
    {
        public NumericParameter Parameter { get; set; }
        public double Value { get; set; }
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public string ShortName => Parameter.ShortName;
    }
}
