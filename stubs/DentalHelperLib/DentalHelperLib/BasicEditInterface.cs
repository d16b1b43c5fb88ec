// Stand-in for the CAD host's DentalHelperLib.BasicEditInterface: the base of the host's mouse edit interfaces on a mesh (viewer objects of the scene).
using DentalBaseDotNet;

namespace DentalHelperLib;

public class BasicEditInterface : ViewerObject
{
    public BasicEditInterface() { }
    public BasicEditInterface(object viewerOrScene) : base(viewerOrScene) { }

    // Raised by the host's mouse handling when the user starts or finishes an edit, or deletes an edited object.
    public event Action<BasicEditInterface> EditActionStartEvent;
    public event Action<BasicEditInterface> EditActionFinishedEvent;
    public event Action<BasicEditInterface> DeleteActionEvent;

    public bool IsEnabled { get; set; } = true;
}
