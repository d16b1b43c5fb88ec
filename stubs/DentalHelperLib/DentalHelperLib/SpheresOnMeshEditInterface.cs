// Stand-in for the CAD host's DentalHelperLib.SpheresOnMeshEditInterface: spheres the user places and drags on one part's mesh.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class SpheresOnMeshEditInterface : BasicEditInterface
{
    public class SpheresOnMeshEditObjectSettings
    {
        public System.Drawing.Color ColorOfSpheres { get; set; }
        public double RadiusOfSpheres { get; set; }
    }

    private readonly List<Vec3> sphereLocations = new();

    public SpheresOnMeshEditInterface(Scene scene, ToothPart part, SpheresOnMeshEditObjectSettings settings)
    {
        Scene = scene;
        Part = part;
        Settings = settings;
    }

    public Scene Scene { get; }
    public ToothPart Part { get; }
    public SpheresOnMeshEditObjectSettings Settings { get; }

    public void AddSphereLocation(Vec3 location) => sphereLocations.Add(location);

    public void SetSphereLocations(IEnumerable<Vec3> locations)
    {
        sphereLocations.Clear();
        sphereLocations.AddRange(locations);
    }

    public List<Vec3> GetSphereLocations() => sphereLocations.ToList();

    public void Clear() => sphereLocations.Clear();

    public override void Dispose() => sphereLocations.Clear();
}
