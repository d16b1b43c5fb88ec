// Stand-in for the CAD host's DentalBaseDotNet.Vertex: a vertex of a mesh; a vertex on no mesh is null.
namespace DentalBaseDotNet;

public class Vertex
{
    public Vertex()
    {
    }

    public Vertex(int index, Vec3 position)
    {
        Index = index;
        Position = position;
    }

    // The index in its mesh; -1 for a vertex on no mesh.
    public int Index { get; } = -1;
    public bool IsNull => Index < 0;
    public Vec3 Position { get; set; }
    public Vec3 Normal { get; set; }

    // The vertices within the given rings and distance around this one; the stand-in keeps no mesh connectivity.
    public List<Vertex> GetNeighborhood(int rings, double maxDistance) => new();

    public static implicit operator Vec3(Vertex vertex) => vertex.Position;
    public double DeformationWeight { get; set; }
    public SurfaceType SurfaceType { get; set; }
    public FeatureLabel FeatureLabels { get; set; }
    public bool FeatureLabelExists(FeatureLabel label) => (FeatureLabels & label) != 0;
}
