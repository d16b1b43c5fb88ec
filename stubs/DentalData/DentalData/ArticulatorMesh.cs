// Stand-in for the CAD host's DentalData.ArticulatorMesh, a mesh of an articulator model (insert, needle, plate or decoration) as its settings file lists it.
namespace DentalData
{
    public class ArticulatorMesh
    {
        // The colour id of an insert (null for parts without one).
        public string Id { get; set; }
        public ArticulatorSides Side { get; set; }
    }
}
