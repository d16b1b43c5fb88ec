// Stand-in for the CAD host's DentalBaseDotNet.MeshFileFormat (host mesh file formats).
namespace DentalBaseDotNet;

public enum MeshFileFormat
{
    STL_Binary,
    Eoff,
    Solveren,
}
