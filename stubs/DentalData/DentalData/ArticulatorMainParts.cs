// Stand-in for the CAD host's DentalData.ArticulatorMainParts, the meshes of an articulator model by part.
namespace DentalData
{
    public class ArticulatorMainParts
    {
        public List<ArticulatorMesh> BennettInserts { get; set; } = new();
        public List<ArticulatorMesh> CondylarInserts { get; set; } = new();
        public ArticulatorMesh Incisalneedle { get; set; }
        public ArticulatorMesh Frontplate { get; set; }
        public ArticulatorMesh FrontplateStatic { get; set; }
        public ArticulatorMesh FrontplateLeft { get; set; }
        public ArticulatorMesh FrontplateRight { get; set; }
    }
}
