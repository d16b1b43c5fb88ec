// Stand-in for the host's dependent parameter on a tooth (SylaNex.DataAccess.Model.Treatment.Parameters.TextualDependentToothWorkParameter).
using SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent;

namespace SylaNex.DataAccess.Model.Treatment.Parameters
{
    public class TextualDependentToothWorkParameter : AToothWorkParameter
    {
        public TextualDependentToothWorkParameter()
        {
        }

        public TextualDependentToothWorkParameter(AToothWorkParameter parentParameter, string dependentParameterString, string dependentParamValueString, DependentParameterKind kind)
        {
            ParentParameter = parentParameter;
            DependentParameterString = dependentParameterString;
            DependentParamValueString = dependentParamValueString;
            DependentParameterKind = kind;
        }

        public AToothWorkParameter ParentParameter { get; set; }
        public string DependentParameterString { get; set; }
        public string DependentParamValueString { get; set; }
        public DependentParameterKind DependentParameterKind { get; set; }
        public override string ShortName => DependentParameterString;
    }
}
