// Stand-in for the host's allowed value of a numeric enum parameter (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.DoubleEnumValue).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class DoubleEnumValue
    {
        public double Value { get; set; }
    }
}
