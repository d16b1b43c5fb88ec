// Stand-in for the CAD host's DentalData.Scene: the viewer scene of a jaw and its objects.
using DentalBaseDotNet;

namespace DentalData;

public class Scene : IScene, IDisposable
{
    public Jaw Jaw { get; set; }
    public List<ViewerObject> ViewerObjects { get; } = new();

    public void AddObject(ViewerObject o) => ViewerObjects.Add(o);
    public void RemoveObject(ViewerObject o) => ViewerObjects.Remove(o);
    public void Dispose() { }
}
