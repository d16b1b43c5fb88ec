// Stand-in for the CAD host's DentalHelperLib.CutViewEditInterface: the handles that move and turn a tooth cut (no handles are drawn).
using DentalBaseDotNet;

namespace DentalHelperLib;

public class CutViewEditInterface : ViewerObject
{
    public CutViewEditInterface(Viewer viewer, System.Drawing.Color colorX, System.Drawing.Color colorY, System.Drawing.Color colorZ) : base(viewer) { }

    public bool Enabled { get; set; }
    public bool ShowControlsForRotationInCutPlane { get; set; }
    public bool RotationOnDoubleClickEnabled { get; set; }
    public ViewerObject CornerMarker { get; private set; }

    public void SetCornerMarker(ViewerObject marker) => CornerMarker = marker;

    // The host moves the rotation handles to the interface's location.
    public void UpdateRotationCenter() { }

    // Raised by the host's handles while and after the user drags them.
    public event EventHandler EditActionStepEvent;
    public event EventHandler EditActionFinishedEvent;
}
