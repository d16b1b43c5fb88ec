// Stand-in for the CAD host's DentalServices.ToothPartMeshPairUpperLower: the upper and lower meshes of a request.
namespace DentalServices;

public class ToothPartMeshPairUpperLower
{
    public ToothPartMeshPairUpperLower(ToothPartMesh upper, ToothPartMesh lower)
    {
        Upper = upper;
        Lower = lower;
    }

    public ToothPartMesh Upper { get; }
    public ToothPartMesh Lower { get; }
}
