// Stand-in for the host's dependent parameter (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.DependentTextualParameter): its values, each offered for one value of its parent (or for any), and its own dependents.
using System.Globalization;
using SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent;

namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class DependentTextualParameter
    {
        public string UniqueId { get; set; }
        public string ShortName { get; set; }
        public DependentParameterKind Kind { get; set; }
        public DependentTextualParameter ParentDependent { get; set; }
        public List<DependentParamTextValue> Values { get; } = new List<DependentParamTextValue>();
        public List<DependentTextualParameter> Children { get; } = new List<DependentTextualParameter>();

        public IEnumerable<DependentParamTextValue> GetDependentValuesFromObject(object parentValue)
        {
            string key = parentValue switch
            {
                ParamTextValue text => text.ShortName,
                DoubleEnumValue number => number.Value.ToString(CultureInfo.InvariantCulture),
                _ => parentValue?.ToString()
            };
            return Values.Where(v => v.ParentValue == null || v.ParentValue == key);
        }

        public IEnumerable<DependentParamTextValue> GetDependentValues(DependentParamTextValue parentValue) =>
            Values.Where(v => v.ParentValue == null || v.ParentValue == parentValue?.ShortName);

        public IEnumerable<DependentTextualParameter> GetDependentParametersFromObject(object parentValue) => Children;

        public IEnumerable<DependentTextualParameter> GetDependentParameters(DependentParamTextValue baseValue) => Children;
    }
}
