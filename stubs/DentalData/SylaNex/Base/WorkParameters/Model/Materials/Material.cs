// Stand-in for the host's material (SylaNex.Base.WorkParameters.Model.Materials.Material).
namespace SylaNex.Base.WorkParameters.Model.Materials
{
    public class Material
    {
        public string ShortName { get; set; }
        public string DisplayName { get; set; }
        public string MaterialClass { get; set; }
        public IList<MaterialParameter> MaterialParameters { get; } = new List<MaterialParameter>();
        public MaterialImage MaterialImage { get; set; }
    }
}
