// Stand-in for the host's material parameter value (SylaNex.Base.WorkParameters.Model.Materials.TextualMaterialParameterValue).
namespace SylaNex.Base.WorkParameters.Model.Materials
{
    public class TextualMaterialParameterValue
    {
        public string ShortName { get; set; }
    }
}
