// Stand-in for the CAD host's DentalHelperLib.BasicEditInterface: the base of the host's mouse edit interfaces on a mesh.
namespace DentalHelperLib;

public class BasicEditInterface : IDisposable
{
    // Raised by the host's mouse handling when the user starts or finishes an edit, or deletes an edited object.
    public event Action<BasicEditInterface> EditActionStartEvent;
    public event Action<BasicEditInterface> EditActionFinishedEvent;
    public event Action<BasicEditInterface> DeleteActionEvent;

    public bool IsEnabled { get; set; } = true;
    public bool Visible { get; set; } = true;

    public virtual void Dispose() { }
}
