// Stand-in for the host's base of a material parameter with its value on a tooth (SylaNex.DataAccess.Model.Treatment.MaterialParameters.ValuedAbstractMaterialParameter).
namespace SylaNex.DataAccess.Model.Treatment.MaterialParameters
{
    public abstract class ValuedAbstractMaterialParameter
    {
        public abstract string ShortName { get; }
        public abstract string ValueString { get; }
    }
}
