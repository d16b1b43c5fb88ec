// Stand-in for the host's remembered material choices (SylaNex.Import.Common.Model.Preferences.MaterialPreferenceCache): target material short name by source material name.
namespace SylaNex.Import.Common.Model.Preferences
{
    public class MaterialPreferenceCache
    {
        public Dictionary<string, string> TargetMaterials { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public bool IsMaterialFilterRequired { get; set; }
        public string PreferredMaterialFilter { get; set; }

        public string GetTargetMaterial(string sourceMaterialName) => TargetMaterials.GetValueOrDefault(sourceMaterialName);

        public void AddOrUpdateMaterialPreference(string sourceMaterialName, string sourceMaterialDisplayName, string filterKeyword,
            string targetMaterialShortName, string targetMaterialDisplayName, string targetMaterialFrontendImageBase64 = null, string targetMaterialFrontendImageName = null)
        {
            TargetMaterials[sourceMaterialName] = targetMaterialShortName;
        }
    }
}
