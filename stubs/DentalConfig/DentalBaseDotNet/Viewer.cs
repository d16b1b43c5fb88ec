// Stand-in for the CAD host's DentalBaseDotNet.Viewer (no rendering: only the viewer's clock and switches).
namespace DentalBaseDotNet;

public class Viewer : IDisposable
{
    public static bool CustomerDisableOutputWriting { get; set; }

    public void EnforceDrawNow() { }

    public long GetCurrentTimePointInMs() => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    public List<ViewerObject> Markers { get; } = new();

    /// <summary>Adds an arrow marker from one point to another.</summary>
    public ViewerObject AddArrowMarker(Vec3 from, Vec3 to, System.Drawing.Color color)
    {
        var marker = new ViewerObject(this) { MatrixToWorld = Matrix4.Translation(from) };
        Markers.Add(marker);
        return marker;
    }

    public virtual void Dispose() { }
}
