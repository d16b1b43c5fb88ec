// Stand-in for the CAD host's DentalData.PrinterPresetXML.MaterialPreset: the construction parameters of one printing material.
namespace DentalData.PrinterPresetXML
{
    public class MaterialPreset
    {
        public MaterialPreset()
        {
        }

        public MaterialPreset(string name, HashSet<ConstructionParamSetting> constructionParams)
        {
            Name = name;
            ConstructionParams = constructionParams.ToList();
        }

        public string Name { get; set; }

        public List<ConstructionParamSetting> ConstructionParams { get; set; } = new List<ConstructionParamSetting>();
    }
}
