// Stand-in for the CAD host's work type configuration (SylaNex.Base.WorkParameters.Model.Treatment.BlackBox.WorkType): the default values of its parameters.
namespace SylaNex.Base.WorkParameters.Model.Treatment.BlackBox
{
    public class WorkType
    {
        public List<WorkTypeParameter> NumericWorkTypeParameters { get; } = [];
        public List<WorkTypeParameter> NumericEnumWorkTypeParameters { get; } = [];
    }

    public record WorkTypeParameter(string ShortName, ParameterDefinition Parameter);

    public record ParameterDefinition(double DefaultValue);
}
