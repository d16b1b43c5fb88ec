// Stand-in for the host's textual material parameter with its value on a tooth (SylaNex.DataAccess.Model.Treatment.MaterialParameters.ValuedTextualMaterialParameter).
using SylaNex.Base.WorkParameters.Model.Materials;

namespace SylaNex.DataAccess.Model.Treatment.MaterialParameters
{
    public class ValuedTextualMaterialParameter : ValuedAbstractMaterialParameter
    {
        public ValuedTextualMaterialParameter(MaterialParameter parameter) => Parameter = parameter;

        public MaterialParameter Parameter { get; }
        public TextualMaterialParameterValue Value { get; set; }
        public override string ShortName => Parameter.ShortName;
        public override string ValueString => Value?.ShortName;
    }
}
