// Stand-in for the host's reconstruction type (SylaNex.Base.WorkParameters.Model.WorkType): its work definitions, one per usable material.
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;

namespace SylaNex.Base.WorkParameters.Model
{
    public class WorkType
    {
        public string ShortName { get; set; }

        public IList<WorkDefinition> UsedMaterials { get; } = new List<WorkDefinition>();

        public IEnumerable<TextualWorkTypeParameter> TextualWorkTypeParameters => UsedMaterials.SelectMany(wd => wd.GetTextualParams());

        public IEnumerable<NumericWorkTypeParameter> NumericWorkTypeParameters => UsedMaterials.SelectMany(wd => wd.GetNumericParams());

        public List<NumericEnumWorkTypeParameter> NumericEnumWorkTypeParameters { get; } = new List<NumericEnumWorkTypeParameter>();

        public WorkDefinition GetWorkDefinition(string materialName) => UsedMaterials.FirstOrDefault(wd => wd.Material?.ShortName == materialName);

        // The definitions whose material belongs to one of the classes.
        public IList<WorkDefinition> FindWorkDefinitionFromMaterialClass(List<string> materialClasses, string filter, WorkParamsInfo workParamsInfo)
        {
            return UsedMaterials.Where(wd => materialClasses.Contains(wd.Material.MaterialClass, StringComparer.OrdinalIgnoreCase)).ToList();
        }
    }
}
