// Stand-in for the host's material picture (SylaNex.Base.WorkParameters.Model.Materials.MaterialImage).
namespace SylaNex.Base.WorkParameters.Model.Materials
{
    public class MaterialImage
    {
        public string Name { get; set; }
        public string Base64Content { get; set; }
    }
}
