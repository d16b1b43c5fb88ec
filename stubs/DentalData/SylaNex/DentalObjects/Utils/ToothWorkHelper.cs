// Stand-in for the host's tooth work helper (SylaNex.DentalObjects.Utils.ToothWorkHelper).
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.DentalObjects.Utils
{
    public static class ToothWorkHelper
    {
        // A definition of the work type whose material has the class of the named material; otherwise its first definition.
        public static WorkDefinition FindWorkDefinitionFromMaterialClassMatchingDefaultFilterOrIfNoMatchThenFirstAvail(WorkParamsInfo workParamsInfo, WorkType workType, string materialName)
        {
            var material = workParamsInfo.Materials.FirstOrDefault(m => m.ShortName == materialName);
            return workType.UsedMaterials.FirstOrDefault(wd => material != null && wd.Material.MaterialClass == material.MaterialClass)
                ?? workType.UsedMaterials.FirstOrDefault();
        }
    }
}
