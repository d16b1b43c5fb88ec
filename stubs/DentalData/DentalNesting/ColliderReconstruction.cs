// Stand-in for the CAD host's DentalNesting.ColliderReconstruction: a collision body placed in a nesting.
namespace DentalNesting
{
    public class ColliderReconstruction : Reconstruction
    {
    }
}
