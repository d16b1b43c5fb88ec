// Stand-in for the host's numeric parameter on a tooth (SylaNex.DataAccess.Model.Treatment.Parameters.NumericToothWorkParameter).
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;

namespace SylaNex.DataAccess.Model.Treatment.Parameters
{
    public class NumericToothWorkParameter : AToothWorkParameter
    {
        public NumericParameter TreatmentParameter { get; set; }
        public double Value { get; set; }
        public override string ShortName => TreatmentParameter?.ShortName;
    }
}
