// Stand-in for the host's group of dependent values (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.DependentParamValueGroup).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class DependentParamValueGroup
    {
        public DependentParamTextValue BaseValueDep { get; set; }
    }
}
