// Stand-in for the host's base of a tooth work parameter (SylaNex.DataAccess.Model.Treatment.Parameters.AToothWorkParameter) with its dependent parameters.
namespace SylaNex.DataAccess.Model.Treatment.Parameters
{
    public abstract class AToothWorkParameter
    {
        public abstract string ShortName { get; }

        public IList<TextualDependentToothWorkParameter> DependentParameterList { get; } = new List<TextualDependentToothWorkParameter>();

        public void AddDependentParameter(TextualDependentToothWorkParameter parameter) => DependentParameterList.Add(parameter);
    }
}
