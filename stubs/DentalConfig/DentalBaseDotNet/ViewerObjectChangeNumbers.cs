// Stand-in for the CAD host's DentalBaseDotNet.ViewerObjectChangeNumbers: the change counters of a viewer object's mesh and placement.
namespace DentalBaseDotNet
{
    public record struct ViewerObjectChangeNumbers(long MeshChangeNumber, long MatrixChangeNumber);
}
