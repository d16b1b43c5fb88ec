// Stand-in for the host's textual parameter of a work definition with its default (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.TextualWorkTypeParameter).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class TextualWorkTypeParameter
    {
        public TextualParameter Parameter { get; set; }
        public ParamTextValue Value { get; set; }
        public string ShortName => Parameter.ShortName;

        public DependentTextualParameter FindDependentParamById(string uniqueId) => Find(Parameter.DependentParameterList, uniqueId);

        private static DependentTextualParameter Find(IEnumerable<DependentTextualParameter> parameters, string uniqueId)
        {
            foreach (var parameter in parameters)
                if ((parameter.UniqueId == uniqueId ? parameter : Find(parameter.Children, uniqueId)) is { } found)
                    return found;
            return null;
        }
    }
}
