// Stand-in for the host's textual material parameter (SylaNex.Base.WorkParameters.Model.Materials.MaterialParameter), e.g. "Color".
namespace SylaNex.Base.WorkParameters.Model.Materials
{
    public class MaterialParameter
    {
        public string ShortName { get; set; }
        public TextualMaterialParameterValue DefaultValue { get; set; }
        public List<TextualMaterialParameterValue> Values { get; set; } = new List<TextualMaterialParameterValue>();
    }
}
