// Stand-in for the CAD host's DentalData.MeshGeometryHashWithMatrix: a part's mesh hash with its placement, to see whether a step changed it.
using DentalBaseDotNet;

namespace DentalData;

public sealed record MeshGeometryHashWithMatrix(int GeometryHash, Matrix4? Matrix);
